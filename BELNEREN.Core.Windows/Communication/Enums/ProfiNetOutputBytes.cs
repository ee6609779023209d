/*
 * Output fields of a frame; the Set* methods of the Profinet helper write each of them.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum ProfiNetOutputBytes
    {
        Status,
        Error,
        Program,
        ComparisonResult,
        ShapesStartByte
    }
}
