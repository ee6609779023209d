/*
 * Send-data payload that carries a single Enable flag.
 */
using BELNEREN.Core.Windows.Communication.Interfaces;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class IRLedSendData : ICommunicationSendData
    {
        public bool Enable { get; set; }
    }
}
