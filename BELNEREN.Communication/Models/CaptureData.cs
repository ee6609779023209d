/*
 * Asks Send to switch the capture lights through CaptureHelper, whatever the link.
 */
using BELNEREN.Communication.Interfaces;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;

namespace BELNEREN.Communication.Models
{
	public class CaptureData : ICommunicationSendData
	{
		public bool LightsOn { get; set; }
	}
}
