/*
 * Groups the selected link with each link's own settings. CommunicationManager loads it from app
 * settings as JSON on every Settings read and falls back to these defaults.
 */
using BELNEREN.Communication.Enums;

namespace BELNEREN.Communication.Models
{
	public class BELNERENCommunicationMethodsSettings
	{
		public BELNERENCommunicationMethod CommunicationMethod { get; set; }
		public BELNERENSerialPortSettings SerialPortSettings { get; } = new BELNERENSerialPortSettings();
		public BELNERENProfinetOverSerialPortSettings ProfinetOverSerialPortSettings { get; } = new BELNERENProfinetOverSerialPortSettings();
		public BELNERENMoldOverGPIOSettings MoldOverGPIOSettings { get; } = new BELNERENMoldOverGPIOSettings();
		public CompareOverGPIOSettings CompareOverGPIOSettings { get; } = new CompareOverGPIOSettings();
	}
}
