/*
 * Send-data payload that carries one MaintenanceMode flag.
 */
using BELNEREN.Core.Windows.Communication.Interfaces;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class MaintenanceModeSendData : ICommunicationSendData
    {
        public bool MaintenanceMode { get; set; }
    }
}
