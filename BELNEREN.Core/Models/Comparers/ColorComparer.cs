/*
 * Compares two interleaved three-channel 16-bit pixel buffers pixel by pixel and collects, for one
 * setting, the points whose colors agree or differ within a tolerance set by the sensitivity. Each
 * buffer index is mapped to a point in shape coordinates by adding the bound's offset. Only points
 * the shape includes are tested. The number of included points is written into the shared results
 * object, and the other comparers reuse that number as their total.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using EmguForImage = Emgu.CV.Image<Emgu.CV.Structure.Gray, ushort>;
using EmguRgbForImage = Emgu.CV.Image<Emgu.CV.Structure.Rgb, ushort>;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BELNEREN.Core.Managers;

namespace BELNEREN.Core.Models.Comparers
{
    class ColorComparer : IComparer, IDisposable
    {
        public async Task<BELNERENResult> Compare(IImage source, IImage captured, IShape shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting belnerenSetting)
        {
            BELNERENResult result = new BELNERENResult(belnerenSetting.ID);

            await Task.Run(() => 
            {
                ushort r1, g1, b1, r2, g2 ,b2;
                
                CPoint point = new CPoint();
                int sensitivity = belnerenSetting.ComparisonSensitivity;

                results.TotalPointsInShape = 0;
                // The tolerance comes from the source image's maximum pixel value scaled by the
                // sensitivity, and every channel is tested against this same delta.
                double delta = source.PixelMaxValue.ToRate(sensitivity);
                // If either buffer pointer is zero, nothing is scanned: the result holds no points
                // and the total stays 0.
                if (source.DataPointer != IntPtr.Zero)
                {
                    unsafe
                    {
                        ushort* pPixels = (ushort*)source.DataPointer.ToPointer();
                        if (captured.DataPointer != IntPtr.Zero)
                        {
                            ushort* pPixels_C = (ushort*)captured.DataPointer.ToPointer();

                            // Assumes both buffers hold Width times Height pixels of three
                            // consecutive ushorts each, with no row padding, and that the captured
                            // buffer is at least as large as the source.
                            for (int i = 0; i < source.Height * source.Width; i++)
                            {
                                r1 = pPixels[i * 3];
                                r2 = pPixels_C[i * 3];

                                g1 = pPixels[i * 3 + 1];
                                g2 = pPixels_C[i * 3 + 1];

                                b1 = pPixels[i * 3 + 2];
                                b2 = pPixels_C[i * 3 + 2];

                                // Example: with Width 100 and the bound at (10, 20), index 250
                                // gives column 50 and row 2, so the point is (60, 22).
                                point.Set(i % source.Width + shapeBound.X, i / source.Width + shapeBound.Y);

                                if (shape.IncludePoint(point, childrenShapes, false))
                                {
                                    results.TotalPointsInShape++;

                                    // The channels are passed in blue-green-red order to a method
                                    // whose parameters are named red-green-blue; all three use the
                                    // same delta, so the order does not change the outcome.
                                    if (InRange(b1, g1, r1, b2, g2, r2, delta))
                                    {
                                        if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
                                        {
                                            // The same point instance is reset by Set on every
                                            // pass, so a clone is stored rather than the shared
                                            // instance.
                                            result.ComparisonPoints.Add(point.Clone());
                                        }
                                    }
                                    else
                                    {
                                        if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
                                        {
                                            result.ComparisonPoints.Add(point.Clone());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });

            return result;
        }

        bool InRange(ushort r1, ushort g1, ushort b1, ushort r2, ushort g2, ushort b2, double rate)
        {
            if (InRange(r1, r2, rate) && InRange(g1, g2, rate) && InRange(b1, b2, rate)) { return true; }
            return false;
        }

        /// <summary>
        /// A value passes when it lies within r of v2 on either side, bounds included. The ushorts
        /// are widened to double, so v2 - r can drop below zero. Example: a v2 of 100 and an r of 5
        /// accept 95 through 105.
        /// </summary>
        bool InRange(ushort v1, ushort v2, double r)
        {
            if (v1 == v2) return true;

            if (v1 > (v2 + r)) return false;

            if (v1 < (v2 - r)) return false;

            return true;
        }

        public void Dispose()
        {
            
        }
    }
}
