/*
 * Event data for compare-over-GPIO notifications. It holds the event kind, which the constructor
 * sets and which stays writable, and a role number that starts at 0.
 */
using BELNEREN.Core.Windows.Communication.Enums;
using BELNEREN.Core.Windows.Models;
using System;

namespace BELNEREN.Core.Windows.Communication.Events
{
    public class CompareOverGPIOEventArgs : EventArgs
    {
        public CompareOverGPIOEventType Type { get; set; }

        public int RoleNumber { get; set; }

        public CompareOverGPIOEventArgs(CompareOverGPIOEventType type)
        {
            Type = type;
        }
    }
}
