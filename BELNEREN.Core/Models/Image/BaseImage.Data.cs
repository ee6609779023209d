using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.Image
{
    /// <summary>
    /// Second part of BaseImage: raw pixel access, text drawing and the data handed to the
    /// deep-learning comparers.
    /// </summary>
    public abstract partial class BaseImage
    {
        /// <summary>
        /// Address of the first pixel: Width x Height x Channels ushorts, row after row with no
        /// padding. IntPtr.Zero when the image is empty.
        /// </summary>
        public IntPtr DataPointer
        {
            get
            {
                if (IsEmpty)
                {
                    return IntPtr.Zero;
                }

                return Channels == 1 ? GImage.MIplImage.ImageData : CImage.MIplImage.ImageData;
            }
        }

        /// <summary>
        /// Writes text with its baseline starting at (x, y).
        /// </summary>
        public void Draw(string text, int x, int y, Color color)
        {
            if (IsEmpty || string.IsNullOrEmpty(text))
            {
                return;
            }

            if (Channels == 1)
            {
                GImage.Draw(text, new Point(x, y), FontFace.HersheyComplexSmall, 1, PixelMaxValue.ToGray(color), 1, LineType.EightConnected);
            }
            else
            {
                CImage.Draw(text, new Point(x, y), FontFace.HersheyComplexSmall, 1, PixelMaxValue.ToColor(color), 1, LineType.EightConnected);
            }
        }

        /// <summary>
        /// The edge picture a neural network gets: Canny edges at threshold, shrunk to 32x32.
        /// </summary>
        public IImage ToANNEdge(double threshold)
        {
            using (IImage edges = ToCannyEdge(threshold))
            {
                return edges.ResizeTo32X32();
            }
        }

        /// <summary>
        /// The image as model input: 32x32 gray values, row after row (1024 values), scaled to 0..1
        /// for an SVM (forSvm) and to -1..1 for the neural network, whose symmetric sigmoid works on
        /// that range.
        /// </summary>
        public float[] ToANNData(bool forSvm)
        {
            if (IsEmpty)
            {
                return null;
            }

            using (IImage gray = ToGray())
            using (IImage small = gray.Width == 32 && gray.Height == 32 ? gray.Clone() : gray.ResizeTo32X32())
            {
                float[] data = new float[small.Width * small.Height];
                unsafe
                {
                    ushort* p = (ushort*)small.DataPointer;
                    for (int i = 0; i < data.Length; i++)
                    {
                        float v = (float)(p[i] / small.PixelMaxValue);
                        data[i] = forSvm ? v : v * 2 - 1;
                    }
                }

                return data;
            }
        }
    }
}
