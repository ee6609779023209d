/*
 * Turns a feature-similarity score between the source and captured images into a count of points.
 * It then trims the shape's point list to that many matching points, or to the remaining
 * non-matching ones. The total from the shared results is reused when an earlier comparison set
 * it; otherwise the list length becomes the total.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace BELNEREN.Core.Models.Comparers
{
    class FeatureComparer : IComparer, IDisposable
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            BELNERENResult result = new BELNERENResult(belnerenSetting.ID);
            
            result.ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes);
            if (results.TotalPointsInShape == 0) { results.TotalPointsInShape = result.ComparisonPoints.Count; }
            double max = await source.CompareFeatures(captured);
            // For example, a similarity of 0.4 with 500 points gives 200 points. A negative
            // correlation counts as 0.
            int numPoints = (int)(Math.Max(0, max) * results.TotalPointsInShape);

            if(belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
            {
                // With 500 points and 200 matching, indices 200 to 499 are removed, which keeps
                // the first 200.
                result.ComparisonPoints.RemoveRange(numPoints, Math.Max(0, results.TotalPointsInShape - numPoints));
            }
            else if(belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
            {
                // With the same numbers, indices 300 to 499 are removed, which keeps 300. Both
                // branches need the list to hold at least the total number of points.
                result.ComparisonPoints.RemoveRange(Math.Max(0, results.TotalPointsInShape - numPoints), numPoints);
            }

            return result;
        }

        public void Dispose()
        {
            
        }
    }
}
