using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BELNEREN.Core.Helpers
{
    /// <summary>
    /// Image hashes for comparing two pictures as a whole: a plain average hash and a perceptual
    /// (DCT) hash, each 64 bits; similarities are percentages of equal bits.
    /// </summary>
    public static class ImageHashingHelper
    {
        /// <summary>
        /// Similarity 0..100 of the average hashes (8x8 gray, one bit per pixel above the mean).
        /// </summary>
        public static double Similarity(Bitmap first, Bitmap second)
        {
            return Similarity(AverageHash(first), AverageHash(second));
        }

        /// <summary>
        /// Similarity 0..100 of the perceptual hashes.
        /// </summary>
        public static double SimilarityPHash(Bitmap first, Bitmap second)
        {
            return Similarity(PHash(first), PHash(second));
        }

        /// <summary>
        /// The perceptual hash as 64 values of 0 or 1, the input of a trained model.
        /// </summary>
        public static float[] CalculateFlotedPHash(Bitmap image)
        {
            bool[] hash = PHash(image);
            if (hash == null) return null;
            float[] result = new float[hash.Length];
            for (int i = 0; i < hash.Length; i++)
            {
                result[i] = hash[i] ? 1f : 0f;
            }
            return result;
        }

        private static double Similarity(bool[] h1, bool[] h2)
        {
            if (h1 == null || h2 == null) return 0;
            int same = 0;
            for (int i = 0; i < h1.Length; i++)
            {
                if (h1[i] == h2[i]) same++;
            }
            return same * 100.0 / h1.Length;
        }

        private static bool[] AverageHash(Bitmap image)
        {
            double[,] g = GrayPixels(image, 8);
            if (g == null) return null;
            double mean = 0;
            foreach (double v in g) mean += v;
            mean /= 64;
            bool[] hash = new bool[64];
            for (int i = 0; i < 64; i++)
            {
                hash[i] = g[i / 8, i % 8] > mean;
            }
            return hash;
        }

        /// <summary>
        /// 32x32 gray, 2-D DCT, the 8x8 lowest frequencies without the DC term compared with their
        /// median.
        /// </summary>
        private static bool[] PHash(Bitmap image)
        {
            const int n = 32;
            double[,] g = GrayPixels(image, n);
            if (g == null) return null;
            double[] coeffs = new double[64];
            for (int u = 0; u < 8; u++)
            {
                for (int v = 0; v < 8; v++)
                {
                    double sum = 0;
                    for (int x = 0; x < n; x++)
                    {
                        double cx = Math.Cos((2 * x + 1) * u * Math.PI / (2 * n));
                        for (int y = 0; y < n; y++)
                        {
                            sum += g[y, x] * cx * Math.Cos((2 * y + 1) * v * Math.PI / (2 * n));
                        }
                    }
                    coeffs[v * 8 + u] = sum;
                }
            }

            double[] sorted = new double[63];
            Array.Copy(coeffs, 1, sorted, 0, 63);
            Array.Sort(sorted);
            double median = sorted[31];
            bool[] hash = new bool[64];
            for (int i = 1; i < 64; i++)
            {
                hash[i] = coeffs[i] > median;
            }
            return hash;
        }

        /// <summary>
        /// The image shrunk to size x size, as gray values [row, column].
        /// </summary>
        private static double[,] GrayPixels(Bitmap image, int size)
        {
            if (image == null || image.Width == 0 || image.Height == 0) return null;
            double[,] g = new double[size, size];
            using (Bitmap small = new Bitmap(size, size))
            {
                using (Graphics graphics = Graphics.FromImage(small))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    graphics.DrawImage(image, 0, 0, size, size);
                }
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        Color c = small.GetPixel(x, y);
                        g[y, x] = c.R * 0.3 + c.G * 0.59 + c.B * 0.11;
                    }
                }
            }
            return g;
        }
    }
}
