/*
 * A standby mode flag that Send forwards only over MoldOverGPIO.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Communication.Models
{
	public class StandbySendData: ICommunicationSendData
	{
		public bool StandbyMode { get; set; }
	}
}
