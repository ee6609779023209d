/*
 * Carries the text decoded as UTF-8 from one serial read; read-only after construction.
 */
using System;

namespace BELNEREN.Core.Windows.Communication.Events
{
    public class SerialPortEventArgs : EventArgs
    {
        public string Message { get; }

        public SerialPortEventArgs(string message)
        {
            Message = message;
        }
    }
}
