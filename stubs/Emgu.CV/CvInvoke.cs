// Stands in for Emgu.CV's CvInvoke and DenseHistogram: the called functions, handed on to OpenCvSharp.Cv2.
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>Copies src into dst (dst keeps its buffer when the sizes match); the mask is not supported.</summary>
        public static void cvCopy(IInputArray src, IOutputArray dst, IntPtr mask)
        {
            CvArrays.ToCv(src).CopyTo(CvArrays.ToCv(dst));
        }

        /// <summary>Median filter with a ksize x ksize window.</summary>
        public static void MedianBlur(IInputArray src, IOutputArray dst, int ksize)
        {
            OpenCvSharp.Cv2.MedianBlur(CvArrays.ToCv(src), CvArrays.ToCv(dst), ksize);
        }

        public static double CompareHist(IInputArray h1, IInputArray h2, HistogramCompMethod method)
        {
            return OpenCvSharp.Cv2.CompareHist(CvArrays.ToCv(h1), CvArrays.ToCv(h2), (OpenCvSharp.HistCompMethods)method);
        }
    }

    /// <summary>A one-dimensional histogram: binSize bins over range.</summary>
    public class DenseHistogram : Mat
    {
        private readonly int binSize;
        private readonly RangeF range;

        public DenseHistogram(int binSize, RangeF range) : base(OpenCvSharp.Mat.ZerosMat(binSize, 1, OpenCvSharp.MatType.CV_32FC1), true)
        {
            this.binSize = binSize;
            this.range = range;
        }

        /// <summary>Counts the values of the images (one channel each) into the bins, added to the counts so far when accumulate.</summary>
        public void Calculate<TDepth>(Image<Gray, TDepth>[] imgs, bool accumulate, Image<Gray, byte> mask) where TDepth : new()
        {
            var mats = new OpenCvSharp.Mat[imgs.Length];
            for (int i = 0; i < imgs.Length; i++)
            {
                mats[i] = imgs[i].CvMat;
            }

            OpenCvSharp.Cv2.CalcHist(mats, new[] { 0 }, mask?.CvMat, CvMat, 1, new[] { binSize }, new[] { new OpenCvSharp.Rangef(range.Min, range.Max) }, true, accumulate);
        }
    }
}
