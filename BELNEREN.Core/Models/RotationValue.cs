/*
 * Holds the result of a rotation check, an angle and a center point, and can make an independent
 * copy.
 */
using BELNEREN.Core.Helpers;

namespace BELNEREN.Core.Models
{
    public class RotationValue
    {
        public double Angle { get; set; } = 0;
        public CPoint Center { get; set; } = new CPoint();

        /// <summary>
        /// Clones Center as well, so changing the copy's point leaves the original unchanged.
        /// </summary>
        public RotationValue Clone()
        {
            return new RotationValue()
            {
                Angle = this.Angle,
                Center = this.Center.Clone()
            };
        }
    }
}
