/*
 * Send-data payload that names a bit by index and reports whether that bit is currently on.
 */
using BELNEREN.Core.Windows.Communication.Interfaces;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class ToggleBitSendData : ICommunicationSendData
    {
        public int BitIndex { get; set; }
        public bool IsCurrentStateOn { get; set; }
    }
}
