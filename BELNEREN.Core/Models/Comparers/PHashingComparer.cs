/*
 * Turns a perceptual-hash similarity percentage of the two images into a point count. The shape's
 * points come from ShowOnlyShapePoints. The list is then trimmed to its leading sim% for matching,
 * or the last sim% is removed for not matching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;

namespace BELNEREN.Core.Models.Comparers
{
    class PHashingComparer : IComparer
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID);
            result.ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes);
            // The total is taken from this list only when no earlier step has set it.
            if (results.TotalPointsInShape == 0)
                results.TotalPointsInShape = result.ComparisonPoints.Count;
            var sim = ImageHashingHelper.SimilarityPHash((System.Drawing.Bitmap)source.SystemImage, (System.Drawing.Bitmap)captured.SystemImage);
            // For example, sim 60 over 500 points gives min 300. Matching keeps the first 300
            // points, and not matching removes the last 300 and keeps 200.
            var min = (int)((sim / 100.0) * results.TotalPointsInShape);
            if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
                result.ComparisonPoints.RemoveRange(min, Math.Max(0, results.TotalPointsInShape - min));
            else if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
                result.ComparisonPoints.RemoveRange(Math.Max(0, results.TotalPointsInShape - min), min);
            return result;
        }
        public void Dispose()
        {

        }
    }
}
