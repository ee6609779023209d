/*
 * Keys for stored settings. Both serial helpers read the SerialPortSettings entry at Start and
 * fall back to defaults.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum SettingOption
    {
        LicenseKey,
        GeneralSettings,
        LastOpenedFilePath,
        BELNERENEmailSettings,
        CurrentLogRows,
        BELNERENCommunicationMethods,
        SerialPortSettings,
        EmailsList,
        SendGridApiKey,
        TTime,
        LicenseVersion,
        Standby
    }
}
