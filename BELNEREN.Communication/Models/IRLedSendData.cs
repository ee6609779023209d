/*
 * An IR LED enable flag that Send forwards only over MoldOverGPIO.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Communication.Models
{
	public class IRLedSendData : ICommunicationSendData
	{
		public bool Enable { get; set; }
	}
}
