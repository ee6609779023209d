/*
 * Compares two single-channel images pixel by pixel. It collects the points that lie inside a
 * shape but outside its child shapes and that either match within a tolerance or differ beyond it.
 * Both images are read as 16-bit buffers with the source's width and height. Each buffer index is
 * turned into shape coordinates by adding the shapeBound offset. The tolerance comes from the
 * setting's sensitivity, which is forced to 5 for some methods, and is scaled against the source's
 * maximum pixel value by ToRate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;

namespace BELNEREN.Core.Models.Comparers
{
    class GrayComparer : IComparer
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID);
            // Images with any other channel count give an empty result, and
            // results.TotalPointsInShape is left as it was.
            if (source.Channels == 1 && captured.Channels == 1)
            {
                await Task.Run(() =>
                {
                    ushort v1, v2;
                    var p = new CPoint();
                    var sensitivity = belnerenSetting.ComparisonSensitivity;
                    if (belnerenSetting.ComparisonMethod.IsNeedToClearSensitivity())
                        sensitivity = 5;
                    // results is shared with the caller, so the count is reset here and then
                    // rebuilt as the number of pixels that fall inside the shape.
                    results.TotalPointsInShape = 0;
                    var r = source.PixelMaxValue.ToRate(sensitivity);
                    unsafe
                    {
                        if (source.DataPointer != IntPtr.Zero)
                        {
                            ushort* p1 = (ushort*)source.DataPointer;
                            if (captured.DataPointer != IntPtr.Zero)
                            {
                                ushort* p2 = (ushort*)captured.DataPointer;
                                // Only the source dimensions drive the loop, so the captured
                                // buffer must hold at least Width*Height 16-bit values. Index i
                                // maps to column i % Width and row i / Width. For example, Width
                                // 100 and i = 250 give (50, 2) before the shapeBound offset is
                                // added.
                                for (var i = 0; i < source.Height * source.Width; i++)
                                {
                                    v1 = p1[i];
                                    v2 = p2[i];
                                    // p is one object reused for every pixel, so it is cloned
                                    // before being stored in the result.
                                    p.Set(i % source.Width + shapeBound.X, i / source.Width + shapeBound.Y);
                                    if (shape.IncludePoint(p, childrenShapes, false))
                                    {
                                        results.TotalPointsInShape++;
                                        // CompareMatching keeps in-range pixels and
                                        // CompareNotMatching keeps out-of-range ones. Any other
                                        // comparison type only counts the pixel.
                                        if (InRange(v1, v2, r))
                                        {
                                            if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
                                                result.ComparisonPoints.Add(p.Clone());
                                        }
                                        else
                                        {
                                            if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
                                                result.ComparisonPoints.Add(p.Clone());
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Two values match when they differ by at most r. For example, v2 = 100 and r = 10 accept
        /// 90 to 110. Both sums are done in double, so v2 - r does not wrap below zero.
        /// </summary>
        private bool InRange(ushort v1, ushort v2, double r)
        {
            if (v1 == v2)
                return true;
            if (v1 > v2 + r)
                return false;
            if (v1 < v2 - r)
                return false;
            return true;
        }
        public void Dispose()
        {

        }
    }
}
