/*
 * Origin of a log row, held in ILogRow.GenerateBy; Device is default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum LogGeneratedBy
    {
        Device,
        User
    }
}
