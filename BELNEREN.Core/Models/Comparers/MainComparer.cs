/*
 * Picks the comparer for the setting's comparison method and runs it, falling back to the
 * pixel-by-pixel gray comparison when no other method matches. On the gray path, both images first
 * pass through a filter built for the method, with the sensitivity as threshold. The filtered
 * copies are compared and then disposed. When this setting is the shape's selected one and the
 * preview listener accepts the shape, clones of the images about to be compared are given to
 * ShapePreviewListener before comparing. Any exception is logged and yields null.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Listener;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Filter;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace BELNEREN.Core.Models.Comparers
{
    public class MainComparer : IComparer
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            try
            {
                // GrayComparer is the default; each later check replaces it only when the method
                // value equals its case.
                IComparer comparer = new GrayComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.ColorPoints)
                    comparer = new ColorComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.FeaturePoints)
                    comparer = new FeatureComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.HistogramPoints)
                    comparer = new HistogramComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.Hashing)
                    comparer = new HashingComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.PerceptualHashing)
                    comparer = new PHashingComparer();
                if (belnerenSetting.ComparisonMethod == ComparisonMethod.FeatureDedectionPoints)
                    comparer = new FeatureDedectionComparer();
                // Only the gray path is filtered. The other comparers receive the unfiltered
                // images.
                if (comparer is GrayComparer)
                {
                    var threshold = belnerenSetting.ComparisonSensitivity;
                    IFilter filter = new MainFilter(belnerenSetting.ComparisonMethod);
                    // The filtered images are disposed when these using blocks end, which is why
                    // the preview receives clones of them.
                    using (var s = filter.Applay(source, threshold, 0))
                    using (var c = filter.Applay(captured, threshold, 0))
                    {
                        if (shape.ComparisonSettings.SelectedSetting().ID == belnerenSetting.ID && ShapePreviewListener.IsValidShape(shape))
                        {
                            ShapePreviewListener.SetSourceImage(s.Clone());
                            ShapePreviewListener.SetCapturedImage(c.Clone());
                            ShapePreviewListener.OnPreviewChanged();
                        }
                        // If the comparer returns a null result, an empty result for this setting
                        // is returned instead.
                        return (await comparer?.Compare(s, c, shape, childrenShapes, results, shapeBound, belnerenSetting)) ?? new BELNERENResult(belnerenSetting.ID);
                    }
                }
                // Non-gray methods preview the unfiltered images.
                if (shape.ComparisonSettings.SelectedSetting().ID == belnerenSetting.ID && ShapePreviewListener.IsValidShape(shape))
                {
                    ShapePreviewListener.SetSourceImage(source.Clone());
                    ShapePreviewListener.SetCapturedImage(captured.Clone());
                    ShapePreviewListener.OnPreviewChanged();
                }
                return (await comparer?.Compare(source, captured, shape, childrenShapes, results, shapeBound, belnerenSetting)) ?? new BELNERENResult(belnerenSetting.ID);
            }
            catch (Exception exc)
            {
                // A comparison that throws gives no result, so the caller can fail the shape
                // instead of reading an empty result as no points found.
                DebugLogHelper.LogException(exc);
                return null;
            }
        }
        public void Dispose()
        {

        }
    }
}
