/*
 * Holds text that SerialPortHelper received, decoded from raw bytes as UTF-8.
 */
using System;

namespace BELNEREN.Communication.Events
{
    public class SerialPortEventArgs : EventArgs
    {
        public string Message { get; }
        public SerialPortEventArgs(string message)
        {
            Message= message;
        }
    }
}
