/*
 * Four directions plus Non; Up is 0 and therefore the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum Movement
    {
        Up,
        Down,
        Left,
        Right,
        Non
    }
}
