/*
 * Holds a single event kind, Compare, stored in CompareOverGPIOEventArgs.Type.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum CompareOverGPIOEventType
    {
        Compare
    }
}
