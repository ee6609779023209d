/*
 * Applies auto contrast to a captured shape image, using the stored per-channel ratio when one is
 * given and non-empty, and otherwise matching it against the source image.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.AutoContrast;

namespace BELNEREN.Core.Helpers
{
    public static class AutoContrastHelper
    {
        public static void ApplyAutoContrast(IImage sourceShapeImage, IImage capturedShapeImage, ShapeAutoContrast shapeAutoContrast = null)
        {
            if(shapeAutoContrast == null || shapeAutoContrast.AutoContrastRatio.IsEmpty)
            {
                capturedShapeImage.AutoContrast(sourceShapeImage);
            }
            else
            {
                capturedShapeImage.AutoContrast(shapeAutoContrast.AutoContrastRatio);
            }
        }
    }
}
