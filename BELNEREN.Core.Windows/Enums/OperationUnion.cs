/*
 * Three boolean combining operators; AND is 0 and thus the default.
 */
namespace BELNEREN.Core.Windows.Enums
{
    public enum OperationUnion
    {
        AND,
        OR,
        XOR
    }
}
