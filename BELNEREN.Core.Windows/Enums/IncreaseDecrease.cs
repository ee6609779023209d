/*
 * Two directions plus Non; Increase is 0 and the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum IncreaseDecrease
    {
        Increase,
        Decrease,
        Non
    }
}
