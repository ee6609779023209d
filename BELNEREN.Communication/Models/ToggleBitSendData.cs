/*
 * A bit index and its current state, which Send forwards to MoldOverGPIOHelper only over
 * MoldOverGPIO.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Communication.Models
{
	public class ToggleBitSendData: ICommunicationSendData
	{
		public int BitIndex { get; set; }
		public bool IsCurrentStateOn { get; set; }
	}
}
