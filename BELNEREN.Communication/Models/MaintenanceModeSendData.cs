/*
 * A maintenance mode flag that Send forwards only over MoldOverGPIO.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Communication.Models
{
	public class MaintenanceModeSendData: ICommunicationSendData
	{
		public bool MaintenanceMode { get; set; }
	}
}
