using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using System;

namespace BELNEREN.Core.Models.Filter
{
    /// <summary>
    /// Turns an image into the one-channel image a pixel comparison method works on. threshold is a
    /// sensitivity in thousandths of the pixel range (as ToRate reads it); the methods that use it
    /// here are the ones whose comparison tolerance is then cleared (IsNeedToClearSensitivity).
    /// Every call returns a new image, which the caller disposes.
    /// </summary>
    public class MainFilter : IFilter, IDisposable
    {
        public ComparisonMethod Method { get; }

        public MainFilter(ComparisonMethod method)
        {
            Method = method;
        }

        public IImage Applay(IImage image, double threshold, double threshold3)
        {
            if (image == null)
            {
                return null;
            }

            double t = image.PixelMaxValue.ToRate(threshold);
            switch (Method)
            {
                case ComparisonMethod.EdgePoints:
                    return image.ToCannyEdge(t);
                case ComparisonMethod.SobleEdgePoints:
                    return image.ToSobleEdge(t);
                case ComparisonMethod.BlackWhitePoints:
                    return ToBlackWhite(image, t, false);
                case ComparisonMethod.BlackWhiteInvertedPoints:
                    return ToBlackWhite(image, t, true);
                case ComparisonMethod.RangedGrayPoints:
                    {
                        // Gray values fall into steps of t: with t 25, 57 becomes 50.
                        IImage gray = image.ToGray();
                        gray.Normalize((ushort)Math.Max(1, Math.Min(ushort.MaxValue, t)));
                        return gray;
                    }
                default:
                    return image.ToGray();
            }
        }

        /// <summary>
        /// Pixels above t become PixelMaxValue and the others 0 (the other way round when inverted).
        /// </summary>
        private static IImage ToBlackWhite(IImage image, double t, bool inverted)
        {
            IImage gray = image.ToGray();
            unsafe
            {
                if (gray.DataPointer != IntPtr.Zero)
                {
                    ushort* p = (ushort*)gray.DataPointer;
                    ushort white = (ushort)gray.PixelMaxValue;
                    for (int i = 0; i < gray.Width * gray.Height; i++)
                    {
                        p[i] = (p[i] > t) != inverted ? white : (ushort)0;
                    }
                }
            }
            return gray;
        }

        public void Dispose()
        {
        }
    }
}
