/*
 * Two result modes; Ignore is 0 and thus the default value.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum RedirectShapeResult
    {
        Ignore,
        Expression
    }
}
