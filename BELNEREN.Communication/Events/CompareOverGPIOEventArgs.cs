/*
 * Carries a compare-over-GPIO event with a role number; unlike the other event args, its Type can
 * be reassigned later.
 */
using BELNEREN.Communication.Enums;
using System;

namespace BELNEREN.Communication.Events
{
    public class CompareOverGPIOEventArgs : EventArgs
    {
        public CompareOverGPIOEventType Type { get; set; }
        public int RoleNumber { get; set; }
        public CompareOverGPIOEventArgs(CompareOverGPIOEventType type) => Type = type;
    }
}
