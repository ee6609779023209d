/*
 * Turns a whole-image hash similarity percentage into a point count. It first gathers the shape's
 * points through ShowOnlyShapePoints. It then trims that list to the leading similarity share of
 * points for matching, or drops that share from the end for not matching.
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
    class HashingComparer : IComparer
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID);
            result.ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes);
            // TotalPointsInShape is filled from this list only when no earlier step has set it.
            if (results.TotalPointsInShape == 0)
                results.TotalPointsInShape = result.ComparisonPoints.Count;
            var sim = ImageHashingHelper.Similarity((System.Drawing.Bitmap)source.SystemImage, (System.Drawing.Bitmap)captured.SystemImage);
            // For example, sim 80 over 1000 points gives min 800. Matching keeps the first 800
            // points, and not matching removes the last 800 and keeps 200.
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
