/*
 * Enumerates three mold models, identified only by number.
 */
namespace BELNEREN.Communication.Enums
{
    public enum MoldModel
    {
        Model1,
        Model2,
        Model3,
    }
}
