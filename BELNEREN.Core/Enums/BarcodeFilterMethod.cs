/*
 * Lists the ways barcode text read from a shape is matched against configured values.
 */
namespace BELNEREN.Core.Enums
{
    public enum BarcodeFilterMethod
    {
        AnyBarcode,
        Equal,
        StartWith,
        EndWith,
        Contain
    }
}
