using Emgu.CV;
using Emgu.CV.CvEnum;
using Newtonsoft.Json;
using System;

namespace BELNEREN.Core.Models
{
    /// <summary>
    /// Key points count and descriptors (one row of floats per key point) of an image. The
    /// descriptors are kept as a plain array so they are saved to JSON with the reference image.
    /// </summary>
    public class ImageKeyPointsDescriptions : IDisposable
    {
        public int MKeyPointsCount { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public float[] Values { get; set; }

        /// <summary>
        /// Takes the descriptors over: they are copied into Values and the Mat is disposed.
        /// </summary>
        [JsonIgnore]
        public Mat Descriptors
        {
            set
            {
                Values = null;
                Rows = 0;
                Cols = 0;
                if (value == null) return;
                if (!value.IsEmpty)
                {
                    Rows = value.Rows;
                    Cols = value.Cols;
                    Values = new float[Rows * Cols];
                    value.CopyTo(Values);
                }
                value.Dispose();
            }
        }

        /// <summary>
        /// A new Mat (Rows x Cols, 32-bit float) on every read, which the caller disposes; null when
        /// there are no descriptors.
        /// </summary>
        [JsonIgnore]
        public Mat DescriptionsAsInputArray
        {
            get
            {
                if (Values == null || Rows == 0 || Cols == 0) return null;
                Mat mat = new Mat(Rows, Cols, DepthType.Cv32F, 1);
                mat.SetTo(Values);
                return mat;
            }
        }

        public ImageKeyPointsDescriptions Clone()
        {
            return new ImageKeyPointsDescriptions() { MKeyPointsCount = MKeyPointsCount, Rows = Rows, Cols = Cols, Values = (float[])Values?.Clone() };
        }

        public void Dispose()
        {
            Values = null;
        }
    }
}
