/*
 * Output fields of the Profinet frame, written through SetValue by the helper's setters.
 */
namespace BELNEREN.Communication.Enums
{
    public enum ProfiNetOutputBytes
    {
        Status,
        Error,
        Program,
        ComparisonResult,
        ShapesStartByte,
    }
}
