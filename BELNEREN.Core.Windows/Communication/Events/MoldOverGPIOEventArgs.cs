/*
 * Event data for mold-over-GPIO notifications. It carries the event kind plus a role number, the
 * raw GPIO byte, mold step, pass/reject counts, status flags and a message. All of these keep
 * their defaults until the sender sets them.
 */
using BELNEREN.Core.Windows.Communication.Enums;
using BELNEREN.Core.Windows.Models;
using System;

namespace BELNEREN.Core.Windows.Communication.Events
{
    public class MoldOverGPIOEventArgs : EventArgs
    {
        /// <summary>
        /// Has no setter, unlike Type on CompareOverGPIOEventArgs, so the constructor's kind is
        /// final.
        /// </summary>
        public MoldOverGPIOEventType Type { get; }

        public int RoleNumber { get; set; }
        public byte GPIOState { get; set; }
        public int MoldStep { get; set; }
        public int RejectCount { get; set; }
        public int PassCount { get; set; }

        public bool RobotMode { get; set; }
        public bool Alarm { get; set; }
        public bool Reject { get; set; }
        public string Message { get; set; }
        public bool Standby { get; set; }
        public bool MaintenanceMode { get; set; }


        public MoldOverGPIOEventArgs(MoldOverGPIOEventType type)
        {
            Type = type;
        }
    }
}
