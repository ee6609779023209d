/*
 * Kinds of event a MoldOverGPIOEventArgs can report: compare, mold status, message.
 */
namespace BELNEREN.Communication.Enums
{
    public enum MoldOverGPIOEventType
    {
        Compare,
        MoldStatus,
        Message
    }
}
