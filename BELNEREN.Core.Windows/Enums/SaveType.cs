/*
 * Two save modes; All is 0 and therefore the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum SaveType
    {
        All,
        WithErrors
    }
}
