/*
 * Send-data payload that carries a single LightsOn flag.
 */
using BELNEREN.Core.Windows.Communication.Interfaces;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class CaptureData : ICommunicationSendData
    {
        public bool LightsOn { get; set; }
    }
}
