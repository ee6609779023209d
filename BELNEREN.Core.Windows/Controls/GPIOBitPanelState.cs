/*
 * Three-valued bit display state; NotSet is 0 and therefore the default.
 */
namespace BELNEREN.Core.Windows.Controls
{
    public enum GPIOBitPanelState
    {
        NotSet,
        On,
        Off
    }
}
