/*
 * Carries one communication event; its Type is fixed at construction, while every other property
 * is settable and keeps its default unless the raiser fills it in.
 */
using BELNEREN.Communication.Enums;
using BELNEREN.Core.Models.Comparison;
using System;

namespace BELNEREN.Communication.Events
{
    public class CommunicationEventArgs : EventArgs
    {
        /// <summary>
        /// Get-only, so the kind of event cannot change after the object is built.
        /// </summary>
        public CommunicationEventType Type { get; }
        public BELNERENRole Role { get; set; }
        public string FileName { get; set; }
        public byte GPIOState {  get; set; }
        public int MoldStep { get; set; }
        public string Message { get; set; }
        public bool RobotMode { get; set; }
        public bool Alarm { get; set; }
        public bool Standby { get; set; }
        public bool MaintenanceMode { get; set; }
        public bool Reject { get; set; }
        public int RejectCount { get; set; }
        public int PassCount { get; set; }
        public CommunicationEventArgs(CommunicationEventType type) => Type = type;
    }
}
