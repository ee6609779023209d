/*
 * Names four communication methods: plain serial, Profinet over serial, and two GPIO modes.
 */
namespace BELNEREN.Communication.Enums
{
    public enum BELNERENCommunicationMethod
    {
        SerialPort,
        ProfinetOverSerialPort,
        MoldOverGPIO,
        CompareOverGPIO
    }
}
