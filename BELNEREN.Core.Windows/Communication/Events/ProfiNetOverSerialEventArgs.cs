/*
 * Carries one ProfinetOverSerialData to DataReceived handlers. After a frame arrives the object is
 * a Clone() result; after a file change it is the helper's own shared object.
 */
using BELNEREN.Core.Windows.Communication.Models;
using System;

namespace BELNEREN.Core.Windows.Communication.Events
{
    public class ProfiNetOverSerialEventArgs : EventArgs
    {
        public ProfinetOverSerialData ProfiNetData { get; }

        public ProfiNetOverSerialEventArgs(ProfinetOverSerialData profiNetData)
        {
            ProfiNetData = profiNetData;
        }
    }
}
