/*
 * Carries a mold-over-GPIO event; the kind is fixed by the constructor, and the settable
 * properties hold GPIO state, mold step, counters, mode flags and a message.
 */
using BELNEREN.Communication.Enums;
using System;

namespace BELNEREN.Communication.Events
{
    public class MoldOverGPIOEventArgs : EventArgs
    {
        public MoldOverGPIOEventType Type { get; }
        public int RoleNumber { get; set; }

        public byte GPIOState {  get; set; }
        public int MoldStep { get; set; }
        public int RejectCount { get; set; }
        public int PassCount { get; set; }
        public bool RobotMode { get; set; }

        public bool Alarm { get; set; }
        public bool Reject { get; set; }

        public string Message { get; set; }
        public bool Standby { get; set; }
        public bool MaintenanceMode { get; set; }

        public MoldOverGPIOEventArgs(MoldOverGPIOEventType type) => Type = type;
    }
}
