/*
 * Names the kinds of event a CommunicationEventArgs instance can carry.
 */
namespace BELNEREN.Communication.Enums
{
    public enum CommunicationEventType
    {
        CompareRole,
        OpenFile,
        MoldStatus,
        Message,
        Capture,
    }
}
