/*
 * Three mold model choices, zero-based, so Model1 is the default value.
 */
namespace BELNEREN.Core.Windows.Communication.Enums
{
    public enum MoldModel
    {
        Model1,
        Model2,
        Model3
    }
}
