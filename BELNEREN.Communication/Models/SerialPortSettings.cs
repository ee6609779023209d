/*
 * Serial link parameters, using the System.IO.Ports enums. The defaults are COM1 at 9600 baud with
 * 8 data bits, no parity and one stop bit.
 */
using System.IO.Ports;

namespace BELNEREN.Communication.Models
{
    public class SerialPortSettings
    {
        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public StopBits StopBits { get; set; } = StopBits.One;
        public Parity Parity { get; set; } = Parity.None;
    }
}
