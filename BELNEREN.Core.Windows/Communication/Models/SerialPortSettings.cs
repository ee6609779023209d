/*
 * Holds serial port parameters with defaults of COM1, 9600 baud, 8 data bits and one stop bit.
 * Parity stays at its enum default, Parity.None.
 */
using System.IO.Ports;

namespace BELNEREN.Core.Windows.Communication.Models
{
    public class SerialPortSettings
    {
        public string PortName { get; set; } = "COM1";
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; } = StopBits.One;
    }
}
