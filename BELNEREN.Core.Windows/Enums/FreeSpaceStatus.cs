/*
 * Three status levels, Ok being 0 and therefore the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum FreeSpaceStatus
    {
        Ok,
        Warning,
        Error
    }
}
