// Stands in for Emgu.CV's array interfaces and its Mat: every array is an OpenCvSharp.Mat underneath,
// which the OpenCvSharp calls of this stub receive.
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    /// <summary>An array that can be read by a function.</summary>
    public interface IInputArray
    {
    }

    /// <summary>An array that a function can write.</summary>
    public interface IOutputArray : IInputArray
    {
    }

    public interface IInputOutputArray : IOutputArray
    {
    }

    /// <summary>An image of any colour and depth.</summary>
    public interface IImage : IInputOutputArray, IDisposable
    {
        Size Size { get; }

        int NumberOfChannels { get; }
    }

    /// <summary>What every array of this stub holds: its OpenCvSharp matrix.</summary>
    internal interface ICvMat
    {
        OpenCvSharp.Mat CvMat { get; }
    }

    internal static class CvArrays
    {
        /// <summary>The OpenCvSharp matrix behind an array of this stub; null for null.</summary>
        internal static OpenCvSharp.Mat ToCv(IInputArray array)
        {
            if (array == null)
            {
                return null;
            }

            if (array is ICvMat m)
            {
                return m.CvMat;
            }

            throw new NotSupportedException("Not an array of this library: " + array.GetType());
        }

        internal static OpenCvSharp.MatType Depth(Type t)
        {
            if (t == typeof(byte)) return OpenCvSharp.MatType.CV_8U;
            if (t == typeof(sbyte)) return OpenCvSharp.MatType.CV_8S;
            if (t == typeof(ushort)) return OpenCvSharp.MatType.CV_16U;
            if (t == typeof(short)) return OpenCvSharp.MatType.CV_16S;
            if (t == typeof(int)) return OpenCvSharp.MatType.CV_32S;
            if (t == typeof(float)) return OpenCvSharp.MatType.CV_32F;
            if (t == typeof(double)) return OpenCvSharp.MatType.CV_64F;
            throw new NotSupportedException("Depth not supported: " + t);
        }

        /// <summary>Copies all pixels, without row padding, into a new byte array.</summary>
        internal static byte[] GetBytes(OpenCvSharp.Mat m)
        {
            if (m == null || m.Empty())
            {
                return null;
            }

            int rowLength = m.Cols * (int)m.ElemSize();
            byte[] bytes = new byte[rowLength * m.Rows];
            if (m.IsContinuous())
            {
                Marshal.Copy(m.Data, bytes, 0, bytes.Length);
            }
            else
            {
                for (int r = 0; r < m.Rows; r++)
                {
                    Marshal.Copy(m.Ptr(r), bytes, r * rowLength, rowLength);
                }
            }

            return bytes;
        }

        /// <summary>Copies unpadded pixel bytes into the existing buffer (as many as both hold).</summary>
        internal static void SetBytes(OpenCvSharp.Mat m, byte[] bytes)
        {
            int rowLength = m.Cols * (int)m.ElemSize();
            int total = Math.Min(bytes.Length, rowLength * m.Rows);
            if (m.IsContinuous())
            {
                Marshal.Copy(bytes, 0, m.Data, total);
            }
            else
            {
                for (int r = 0; r < m.Rows && r * rowLength < total; r++)
                {
                    Marshal.Copy(bytes, r * rowLength, m.Ptr(r), Math.Min(rowLength, total - r * rowLength));
                }
            }
        }

        internal static OpenCvSharp.Scalar ToScalar(IColor color)
        {
            return color.MCvScalar.ToScalar();
        }
    }

    /// <summary>
    /// A matrix of any type. A Mat made by this library owns its data; a Mat handed out by an image or a matrix
    /// (their Mat property) shares it, and disposing it leaves the data to its owner.
    /// </summary>
    public class Mat : IInputOutputArray, IImage, ICvMat
    {
        private readonly bool owns;

        internal OpenCvSharp.Mat CvMat { get; set; }

        OpenCvSharp.Mat ICvMat.CvMat { get { return CvMat; } }

        public Mat()
        {
            CvMat = new OpenCvSharp.Mat();
            owns = true;
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            CvMat = OpenCvSharp.Mat.ZerosMat(rows, cols, OpenCvSharp.MatType.MakeType((int)type, channels));
            owns = true;
        }

        internal Mat(OpenCvSharp.Mat mat, bool ownsData)
        {
            CvMat = mat;
            owns = ownsData;
        }

        public int Rows { get { return CvMat.Rows; } }

        public int Cols { get { return CvMat.Cols; } }

        public int Width { get { return CvMat.Cols; } }

        public int Height { get { return CvMat.Rows; } }

        public Size Size { get { return new Size(CvMat.Cols, CvMat.Rows); } }

        public int NumberOfChannels { get { return CvMat.Channels(); } }

        public DepthType Depth { get { return CvMat.Empty() ? DepthType.Default : (DepthType)CvMat.Depth(); } }

        public bool IsEmpty { get { return CvMat == null || CvMat.Empty(); } }

        /// <summary>The address of the first element.</summary>
        public IntPtr DataPointer { get { return IsEmpty ? IntPtr.Zero : CvMat.Data; } }

        /// <summary>Copies the elements into data (its type must match the depth).</summary>
        public void CopyTo<T>(T[] data) where T : struct
        {
            using (OpenCvSharp.Mat c = CvMat.IsContinuous() ? null : CvMat.Clone())
            {
                var src = c ?? CvMat;
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                try
                {
                    int bytes = Math.Min(Buffer.ByteLength(data), (int)(src.Total() * src.ElemSize()));
                    unsafe
                    {
                        Buffer.MemoryCopy((void*)src.Data, (void*)handle.AddrOfPinnedObject(), bytes, bytes);
                    }
                }
                finally
                {
                    handle.Free();
                }
            }
        }

        /// <summary>Copies data into the elements (its type must match the depth).</summary>
        public void SetTo<T>(T[] data) where T : struct
        {
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                int bytes = Math.Min(Buffer.ByteLength(data), (int)(CvMat.Total() * CvMat.ElemSize()));
                unsafe
                {
                    Buffer.MemoryCopy((void*)handle.AddrOfPinnedObject(), (void*)CvMat.Data, bytes, bytes);
                }
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Converts to an image of the given colour and depth: channels by colour conversion (1 channel is gray,
        /// 3 are BGR, 4 are BGRA), depth as ColorConversion.ToDepth does.
        /// </summary>
        public Image<TColor, TDepth> ToImage<TColor, TDepth>(bool tryShareData = false)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return new Image<TColor, TDepth>(ColorConversion.Convert(CvMat, ColorConversion.KindOfChannels(CvMat.Channels()), ColorConversion.KindOf(typeof(TColor)), CvArrays.Depth(typeof(TDepth))));
        }

        public void Dispose()
        {
            if (owns)
            {
                CvMat?.Dispose();
            }
            CvMat = null;
        }
    }

    /// <summary>The colour conversions between the colour types of the images.</summary>
    internal static class ColorConversion
    {
        internal enum Kind { Gray, Bgr, Hsv, Bgra }

        internal static Kind KindOf(Type t)
        {
            if (t == typeof(Gray)) return Kind.Gray;
            if (t == typeof(Bgr)) return Kind.Bgr;
            if (t == typeof(Hsv)) return Kind.Hsv;
            throw new NotSupportedException("Colour not supported: " + t);
        }

        internal static Kind KindOfChannels(int channels)
        {
            return channels == 1 ? Kind.Gray : channels == 4 ? Kind.Bgra : Kind.Bgr;
        }

        internal static int Channels(Kind kind)
        {
            return kind == Kind.Gray ? 1 : kind == Kind.Bgra ? 4 : 3;
        }

        private static OpenCvSharp.ColorConversionCodes[] Steps(Kind from, Kind to)
        {
            if (from == to)
            {
                return new OpenCvSharp.ColorConversionCodes[0];
            }

            // Everything goes through BGR, except the direct codes OpenCV has.
            switch (from)
            {
                case Kind.Gray:
                    if (to == Kind.Bgr) return new[] { OpenCvSharp.ColorConversionCodes.GRAY2BGR };
                    break;
                case Kind.Bgr:
                    if (to == Kind.Gray) return new[] { OpenCvSharp.ColorConversionCodes.BGR2GRAY };
                    if (to == Kind.Hsv) return new[] { OpenCvSharp.ColorConversionCodes.BGR2HSV };
                    if (to == Kind.Bgra) return new[] { OpenCvSharp.ColorConversionCodes.BGR2BGRA };
                    break;
                case Kind.Hsv:
                    if (to == Kind.Bgr) return new[] { OpenCvSharp.ColorConversionCodes.HSV2BGR };
                    break;
                case Kind.Bgra:
                    if (to == Kind.Bgr) return new[] { OpenCvSharp.ColorConversionCodes.BGRA2BGR };
                    if (to == Kind.Gray) return new[] { OpenCvSharp.ColorConversionCodes.BGRA2GRAY };
                    break;
            }

            var first = Steps(from, Kind.Bgr);
            var second = Steps(Kind.Bgr, to);
            var all = new OpenCvSharp.ColorConversionCodes[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }

        /// <summary>
        /// The depth step of a conversion. To 8 bits from a deeper depth, an image whose values leave 0..255 is
        /// mapped from its own minimum..maximum (all channels together) onto 0..255; otherwise the values are
        /// copied as they are. To other depths it is a plain saturating cast.
        /// </summary>
        internal static OpenCvSharp.Mat ToDepth(OpenCvSharp.Mat src, int depth)
        {
            double scale = 1, shift = 0;
            if (depth == OpenCvSharp.MatType.CV_8U && src.Depth() != OpenCvSharp.MatType.CV_8U)
            {
                using (var all = src.Reshape(1))
                {
                    OpenCvSharp.Cv2.MinMaxLoc(all, out double min, out double max);
                    if (max > 255 || min < 0)
                    {
                        scale = max > min ? 255 / (max - min) : 0;
                        shift = -min * scale;
                    }
                }
            }

            var result = new OpenCvSharp.Mat();
            src.ConvertTo(result, OpenCvSharp.MatType.MakeType(depth, src.Channels()), scale, shift);
            return result;
        }

        /// <summary>
        /// A new matrix in the target colour and depth. The depth step (ToDepth) comes first, then the colour
        /// is converted, except when the target is deeper than 8-bit and the source colour needs no
        /// 8-bit step: then the colour is converted at the source depth.
        /// </summary>
        internal static OpenCvSharp.Mat Convert(OpenCvSharp.Mat src, Kind from, Kind to, OpenCvSharp.MatType depth)
        {
            var steps = Steps(from, to);
            OpenCvSharp.Mat current = src;
            OpenCvSharp.Mat result;

            if (steps.Length == 0)
            {
                return ToDepth(src, depth.Depth);
            }

            bool depthFirst = src.Depth() != depth.Depth && (depth.Depth == OpenCvSharp.MatType.CV_8U || depth.Depth == OpenCvSharp.MatType.CV_32F
                || from == Kind.Hsv || to == Kind.Hsv);

            if (depthFirst)
            {
                current = ToDepth(src, depth.Depth);
            }

            foreach (var code in steps)
            {
                var next = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.CvtColor(current, next, code);
                if (current != src)
                {
                    current.Dispose();
                }
                current = next;
            }

            if (current.Depth() != depth.Depth)
            {
                result = ToDepth(current, depth.Depth);
                if (current != src)
                {
                    current.Dispose();
                }
                return result;
            }

            return current == src ? src.Clone() : current;
        }
    }
}
