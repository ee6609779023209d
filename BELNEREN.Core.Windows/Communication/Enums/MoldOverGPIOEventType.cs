/*
 * Three event kinds held in the read-only MoldOverGPIOEventArgs.Type: compare, mold status and
 * message.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum MoldOverGPIOEventType
    {
        Compare,
        MoldStatus,
        Message
    }
}
