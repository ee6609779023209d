namespace BELNEREN.Communication.Interfaces
{
    /// <summary>
    /// Marks what can be handed to CommunicationManager.Send; Send dispatches on the concrete type
    /// (ComparisonSendData, ToggleBitSendData, StandbySendData, MaintenanceModeSendData,
    /// IRLedSendData, CaptureData).
    /// </summary>
    public interface ICommunicationSendData
    {
    }
}
