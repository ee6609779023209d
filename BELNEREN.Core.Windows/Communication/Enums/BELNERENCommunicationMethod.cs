/*
 * Enumerates four communication methods, from plain serial to two GPIO-based modes.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum BELNERENCommunicationMethod
    {
        SerialPort,
        ProfinetOverSerialPort,
        MoldOverGPIO,
        CompareOverGPIO
    }
}
