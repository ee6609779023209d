/*
 * Event data shared by the communication methods. The event type is fixed in the constructor and
 * cannot change. Every other member is settable and stays at its default (false, 0 or null) until
 * the sender fills it: role, file name, raw GPIO byte, mold step, message, status flags and
 * pass/reject counters. A handler should therefore not read an unset field as a real zero or
 * false.
 */
using BELNEREN.Core.Models;
using BELNEREN.Core.Windows.Communication.Enums;
using BELNEREN.Core.Windows.Models;
using System;

namespace BELNEREN.Core.Windows.Communication.Events
{
    public class CommunicationEventArgs : EventArgs
    {
        // Common
        public CommunicationEventType Type { get; }
        public BELNERENRole Role { get; set; }

        public string FileName { get; set; }

        // Common over GPIO, PLC Interface, Profinet over serial port
        public byte GPIOState { get; set; }
        public int MoldStep { get; set; }
        public string Message { get; set; }
        public bool RobotMode { get; set; }
        public bool Alarm { get; set; }
        public bool Standby { get; set; }
        public bool MaintenanceMode { get; set; }
        public bool Reject { get; set; }
        public int RejectCount { get; set; }
        public int PassCount { get; set; }

        public CommunicationEventArgs(CommunicationEventType type)
        {
            Type = type;
        }
    }
}
