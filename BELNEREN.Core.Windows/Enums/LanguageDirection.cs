/*
 * Two text directions; RightToLeft is 0 and therefore the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum LanguageDirection
    {
        RightToLeft,
        LeftToRight
    }
}
