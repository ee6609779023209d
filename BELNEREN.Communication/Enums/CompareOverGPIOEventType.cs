/*
 * Kinds of compare-over-GPIO event; Compare is the only one.
 */
namespace BELNEREN.Communication.Enums
{
    public enum CompareOverGPIOEventType
    {
        Compare,
    }
}
