/*
 * Send-data payload that carries a single StandbyMode flag.
 */
using BELNEREN.Core.Windows.Communication.Interfaces;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class StandbySendData : ICommunicationSendData
    {
        public bool StandbyMode { get; set; }
    }
}
