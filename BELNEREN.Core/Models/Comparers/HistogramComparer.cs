/*
 * Rates how alike two images are by correlating their histograms for channels 0, 1 and 2. It turns
 * the weakest correlation into a count of shape points. The shape's points come from
 * ShowOnlyShapePoints. All six histograms use the same bin count and the source's value range, so
 * each source channel is compared bin for bin with the matching captured channel. The point list
 * is then trimmed from the end, leaving a share that follows the correlation for matching or the
 * remaining share for not matching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using Emgu.CV;
using Emgu.CV.Structure;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.Comparers
{
    class HistogramComparer : IComparer
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID);
            // The bin count falls as sensitivity rises. Sensitivity 0 gives 1024 bins, 500 gives
            // 512 and 1000 gives 0.
            var sensitivity = (int)((1.0 - (belnerenSetting.ComparisonSensitivity / 1000.0)) * 1024);
            result.ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes);
            // The total is taken from this list only when no earlier step has set it.
            if (results.TotalPointsInShape == 0)
                results.TotalPointsInShape = result.ComparisonPoints.Count;
            // Range covers the image's own value span (0..PixelMaxValue) for every channel.
            using (DenseHistogram hBlue = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
            using (DenseHistogram hGreen = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
            using (DenseHistogram hRed = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
            {
                source.CalculateHistogram(0, hBlue);
                source.CalculateHistogram(1, hGreen);
                source.CalculateHistogram(2, hRed);
                // The captured histograms also use the source's PixelMaxValue range, so their bins
                // line up with the source bins.
                using (DenseHistogram hcBlue = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
                using (DenseHistogram hcGreen = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
                using (DenseHistogram hcRed = new DenseHistogram(sensitivity, new RangeF(0, (float)source.PixelMaxValue + 1)))
                {
                    captured.CalculateHistogram(0, hcBlue);
                    captured.CalculateHistogram(1, hcGreen);
                    captured.CalculateHistogram(2, hcRed);
                    // Correl gives 1 for identical distributions and falls toward -1 as they
                    // diverge.
                    var cBlue = CvInvoke.CompareHist(hBlue, hcBlue, Emgu.CV.CvEnum.HistogramCompMethod.Correl);
                    var cGreen = CvInvoke.CompareHist(hGreen, hcGreen, Emgu.CV.CvEnum.HistogramCompMethod.Correl);
                    var cRed = CvInvoke.CompareHist(hRed, hcRed, Emgu.CV.CvEnum.HistogramCompMethod.Correl);
                    // The weakest channel decides; for example correlations 0.9, 0.7, 0.95 with
                    // 1000 points give min 700. A negative correlation counts as 0.
                    var min = (int)(Math.Max(0, Math.Min(Math.Min(cBlue, cGreen), cRed)) * results.TotalPointsInShape);
                    // Matching keeps the first min points. Not matching removes the last min
                    // points and keeps the rest.
                    if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
                        result.ComparisonPoints.RemoveRange(min, Math.Max(0, results.TotalPointsInShape - min));
                    else if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
                        result.ComparisonPoints.RemoveRange(Math.Max(0, results.TotalPointsInShape - min), min);
                }
            }
            return result;
        }
        public void Dispose()
        {

        }
    }
}
