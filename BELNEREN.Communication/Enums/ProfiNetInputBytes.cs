/*
 * Input fields of a Profinet frame; received byte i goes to the i-th smallest value.
 */
namespace BELNEREN.Communication.Enums
{
    public enum ProfiNetInputBytes
    {
        Control,
        Program,
    }
}
