/*
 * Wraps Profinet data for DataReceived handlers; ProfinetOverSerialPortHelper passes either a
 * clone or its shared frame.
 */
using BELNEREN.Communication.Models;
using System;

namespace BELNEREN.Communication.Events
{
    public class ProfiNetOverSerialEventArgs : EventArgs
    {
        public ProfinetOverSerialData? ProfiNetData { get; }
        public ProfiNetOverSerialEventArgs(ProfinetOverSerialData? profiNetData)
        {
            ProfiNetData = profiNetData;
        }
    }
}
