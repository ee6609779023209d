/*
 * Positions in an incoming frame: Port_DataReceived stores byte i under the i-th value, so Control
 * is first.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum ProfiNetInputBytes
    {
        Control,
        Program
    }
}
