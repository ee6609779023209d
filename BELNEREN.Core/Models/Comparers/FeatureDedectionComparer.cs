/*
 * Works like the feature comparer, but the score comes from a detected-feature comparison run with
 * a threshold derived from the sensitivity. That score is read as a percentage of the shape's
 * points, and the point list is then trimmed to the matching or the non-matching share.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace BELNEREN.Core.Models.Comparers
{
    class FeatureDedectionComparer : IComparer, IDisposable
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            BELNERENResult result = new BELNERENResult(belnerenSetting.ID);

            result.ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes);
            if (results.TotalPointsInShape == 0) { results.TotalPointsInShape = result.ComparisonPoints.Count; }
            // Sensitivity is read in thousandths: the default of 100 gives a threshold of 0.9, and
            // 1000 gives 0.
            double max = await source.CompareDedectedFeatures(captured, 1 - (belnerenSetting.ComparisonSensitivity / 1000.0f));
            // A score of 40 over 500 points gives 200 points; the cast truncates toward zero.
            int numPoints = (int)((max / 100.0) * results.TotalPointsInShape);

            if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
            {
                result.ComparisonPoints.RemoveRange(numPoints, Math.Max(0, results.TotalPointsInShape - numPoints));
            }
            else if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
            {
                result.ComparisonPoints.RemoveRange(Math.Max(0, results.TotalPointsInShape - numPoints), numPoints);
            }

            return result;
        }

        public void Dispose()
        {

        }
    }
}
