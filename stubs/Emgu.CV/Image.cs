// Stands in for Emgu.CV's CvArray<TDepth> and Image<TColor,TDepth>: an image is an OpenCvSharp.Mat of the colour's
// channel count and the depth's element type, continuous (no row padding); new images are zero-filled.
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    /// <summary>An array of elements of type TDepth.</summary>
    public abstract class CvArray<TDepth> : IInputOutputArray, ICvMat, IDisposable where TDepth : new()
    {
        internal OpenCvSharp.Mat CvMat { get; set; }

        OpenCvSharp.Mat ICvMat.CvMat { get { return CvMat; } }

        public int Width { get { return CvMat.Cols; } }

        public int Height { get { return CvMat.Rows; } }

        public int Rows { get { return CvMat.Rows; } }

        public int Cols { get { return CvMat.Cols; } }

        public Size Size { get { return CvMat == null ? Size.Empty : new Size(CvMat.Cols, CvMat.Rows); } }

        public int NumberOfChannels { get { return CvMat.Channels(); } }

        /// <summary>The pixel bytes without row padding; set copies them into the existing buffer.</summary>
        public byte[] Bytes
        {
            get
            {
                return CvArrays.GetBytes(CvMat);
            }
            set
            {
                CvArrays.SetBytes(CvMat, value);
            }
        }

        /// <summary>A Mat sharing this array's data.</summary>
        public Mat Mat
        {
            get
            {
                return new Mat(CvMat, false);
            }
        }

        public void SetZero()
        {
            CvMat.SetTo(OpenCvSharp.Scalar.All(0));
        }

        /// <summary>Sets every element of every channel to value.</summary>
        public void SetValue(double value)
        {
            CvMat.SetTo(OpenCvSharp.Scalar.All(value));
        }

        public virtual void Dispose()
        {
            CvMat?.Dispose();
            CvMat = null;
        }
    }

    /// <summary>An image of colour TColor and depth TDepth.</summary>
    public class Image<TColor, TDepth> : CvArray<TDepth>, IImage
        where TColor : struct, IColor
        where TDepth : new()
    {
        private static readonly ColorConversion.Kind kind = ColorConversion.KindOf(typeof(TColor));

        private static OpenCvSharp.MatType MatType
        {
            get { return OpenCvSharp.MatType.MakeType(CvArrays.Depth(typeof(TDepth)).Depth, ColorConversion.Channels(kind)); }
        }

        /// <summary>A zero-filled image.</summary>
        public Image(int width, int height)
        {
            CvMat = OpenCvSharp.Mat.ZerosMat(height, width, MatType);
        }

        /// <summary>A zero-filled image.</summary>
        public Image(Size size) : this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// Loads an image file; its colour is converted to TColor and its depth converted to TDepth (see Convert).
        /// </summary>
        public Image(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException(string.Format("File {0} does not exist", fileName));
            }

            using (var loaded = OpenCvSharp.Cv2.ImRead(fileName, OpenCvSharp.ImreadModes.AnyColor | OpenCvSharp.ImreadModes.AnyDepth))
            {
                if (loaded.Empty())
                {
                    throw new ArgumentException(string.Format("Unable to decode file: {0}", fileName));
                }

                CvMat = ColorConversion.Convert(loaded, ColorConversion.KindOfChannels(loaded.Channels()), kind, CvArrays.Depth(typeof(TDepth)));
            }
        }

        /// <summary>Takes ownership of mat (already of this colour and depth).</summary>
        internal Image(OpenCvSharp.Mat mat)
        {
            CvMat = mat;
        }

        /// <summary>One channel as a new gray image.</summary>
        public Image<Gray, TDepth> this[int channel]
        {
            get
            {
                return new Image<Gray, TDepth>(CvMat.ExtractChannel(channel));
            }
        }

        /// <summary>
        /// The image as a 24-bit Bitmap: converted to BGR at 8 bits as Convert does. Set copies a
        /// Bitmap in, converted to this colour and depth, resizing this image to the Bitmap's size when they differ.
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                using (var bgr = ColorConversion.Convert(CvMat, kind, ColorConversion.Kind.Bgr, OpenCvSharp.MatType.CV_8U))
                {
                    var bmp = new Bitmap(bgr.Cols, bgr.Rows, PixelFormat.Format24bppRgb);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    try
                    {
                        byte[] bytes = CvArrays.GetBytes(bgr);
                        int rowLength = bgr.Cols * 3;
                        for (int r = 0; r < bgr.Rows; r++)
                        {
                            Marshal.Copy(bytes, r * rowLength, data.Scan0 + r * data.Stride, rowLength);
                        }
                    }
                    finally
                    {
                        bmp.UnlockBits(data);
                    }
                    return bmp;
                }
            }
            set
            {
                using (var bgr = FromBitmap(value))
                {
                    var converted = ColorConversion.Convert(bgr, ColorConversion.Kind.Bgr, kind, CvArrays.Depth(typeof(TDepth)));
                    if (CvMat != null && CvMat.Rows == converted.Rows && CvMat.Cols == converted.Cols)
                    {
                        // The existing buffer is kept, so pointers to it stay valid.
                        converted.CopyTo(CvMat);
                        converted.Dispose();
                    }
                    else
                    {
                        CvMat?.Dispose();
                        CvMat = converted;
                    }
                }
            }
        }

        /// <summary>The Bitmap's pixels as an 8-bit BGR matrix, read through LockBits.</summary>
        private static OpenCvSharp.Mat FromBitmap(Bitmap bitmap)
        {
            Bitmap source = bitmap;
            if (bitmap.PixelFormat != PixelFormat.Format24bppRgb)
            {
                source = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
                using (var g = Graphics.FromImage(source))
                {
                    g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                }
            }

            try
            {
                var mat = new OpenCvSharp.Mat(source.Height, source.Width, OpenCvSharp.MatType.CV_8UC3);
                BitmapData data = source.LockBits(new Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    int rowLength = source.Width * 3;
                    byte[] row = new byte[rowLength];
                    for (int r = 0; r < source.Height; r++)
                    {
                        Marshal.Copy(data.Scan0 + r * data.Stride, row, 0, rowLength);
                        Marshal.Copy(row, 0, mat.Ptr(r), rowLength);
                    }
                }
                finally
                {
                    source.UnlockBits(data);
                }
                return mat;
            }
            finally
            {
                if (source != bitmap)
                {
                    source.Dispose();
                }
            }
        }

        /// <summary>The mean of each channel.</summary>
        public TColor GetAverage()
        {
            TColor c = new TColor();
            c.MCvScalar = MCvScalar.FromScalar(OpenCvSharp.Cv2.Mean(CvMat));
            return c;
        }

        /// <summary>
        /// A copy in another colour and depth. To 8 bits from a deeper depth, an image whose values leave 0..255 is
        /// mapped from its own minimum..maximum onto 0..255, otherwise copied as it is; other depths are cast.
        /// </summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            return new Image<TOtherColor, TOtherDepth>(ColorConversion.Convert(CvMat, kind, ColorConversion.KindOf(typeof(TOtherColor)), CvArrays.Depth(typeof(TOtherDepth))));
        }

        /// <summary>The image header: the address of the first pixel (rows are not padded).</summary>
        public MIplImage MIplImage
        {
            get
            {
                return new MIplImage { ImageData = CvMat.Data };
            }
        }

        /// <summary>A copy with each value v turned into v * scale + shift, rounded and saturated to TOtherDepth.</summary>
        public Image<TColor, TOtherDepth> ConvertScale<TOtherDepth>(double scale, double shift) where TOtherDepth : new()
        {
            var dst = new OpenCvSharp.Mat();
            CvMat.ConvertTo(dst, OpenCvSharp.MatType.MakeType(CvArrays.Depth(typeof(TOtherDepth)).Depth, NumberOfChannels), scale, shift);
            return new Image<TColor, TOtherDepth>(dst);
        }

        /// <summary>Canny edges of an 8-bit image: edge pixels 255, the rest 0.</summary>
        public Image<Gray, TDepth> Canny(double thresh, double threshLinking)
        {
            var dst = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Canny(CvMat, dst, thresh, threshLinking);
            return new Image<Gray, TDepth>(dst);
        }

        /// <summary>A copy of the region roi, clipped to the image.</summary>
        public Image<TColor, TDepth> Copy(Rectangle roi)
        {
            roi.Intersect(new Rectangle(0, 0, Width, Height));
            return new Image<TColor, TDepth>(CvMat.Clone(new OpenCvSharp.Rect(roi.X, roi.Y, roi.Width, roi.Height)));
        }

        public Image<TColor, TDepth> Resize(int width, int height, Inter interpolationType)
        {
            var dst = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.Resize(CvMat, dst, new OpenCvSharp.Size(width, height), 0, 0, (OpenCvSharp.InterpolationFlags)interpolationType);
            return new Image<TColor, TDepth>(dst);
        }

        /// <summary>
        /// Rotates about the image centre; a positive angle turns the picture clockwise. With crop the size is kept,
        /// otherwise the image grows to hold the whole turned picture. Uncovered area gets the background colour.
        /// </summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background, bool crop = true)
        {
            return Rotate(angle, new PointF(Width * 0.5f, Height * 0.5f), Inter.Linear, background, crop);
        }

        /// <summary>Rotates about center; see Rotate(angle, background, crop). Area interpolation is done as linear.</summary>
        public Image<TColor, TDepth> Rotate(double angle, PointF center, Inter interpolationMethod, TColor background, bool crop)
        {
            using (var m = OpenCvSharp.Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(center.X, center.Y), -angle, 1))
            {
                var size = new OpenCvSharp.Size(Width, Height);
                if (!crop)
                {
                    // The box around the four turned corners, moved to the origin.
                    double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                    foreach (var p in new[] { new PointF(0, 0), new PointF(Width, 0), new PointF(0, Height), new PointF(Width, Height) })
                    {
                        double x = m.At<double>(0, 0) * p.X + m.At<double>(0, 1) * p.Y + m.At<double>(0, 2);
                        double y = m.At<double>(1, 0) * p.X + m.At<double>(1, 1) * p.Y + m.At<double>(1, 2);
                        minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                        minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                    }
                    m.Set<double>(0, 2, m.At<double>(0, 2) - minX);
                    m.Set<double>(1, 2, m.At<double>(1, 2) - minY);
                    size = new OpenCvSharp.Size((int)Math.Round(maxX - minX), (int)Math.Round(maxY - minY));
                }

                var flags = interpolationMethod == Inter.Area ? OpenCvSharp.InterpolationFlags.Linear : (OpenCvSharp.InterpolationFlags)interpolationMethod;
                var dst = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.WarpAffine(CvMat, dst, m, size, flags, OpenCvSharp.BorderTypes.Constant, CvArrays.ToScalar(background));
                return new Image<TColor, TDepth>(dst);
            }
        }

        /// <summary>Gaussian blur with a square kernel of kernelSize (odd); the sigma follows from the size.</summary>
        public Image<TColor, TDepth> SmoothGaussian(int kernelSize)
        {
            var dst = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.GaussianBlur(CvMat, dst, new OpenCvSharp.Size(kernelSize, kernelSize), 0);
            return new Image<TColor, TDepth>(dst);
        }

        /// <summary>Slides template over this image; one score per position.</summary>
        public Image<Gray, float> MatchTemplate(Image<TColor, TDepth> template, TemplateMatchingType method)
        {
            var dst = new OpenCvSharp.Mat();
            OpenCvSharp.Cv2.MatchTemplate(CvMat, template.CvMat, dst, (OpenCvSharp.TemplateMatchModes)method);
            return new Image<Gray, float>(dst);
        }

        /// <summary>Per channel: the smallest and largest values and their first locations.</summary>
        public void MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations)
        {
            int channels = NumberOfChannels;
            minValues = new double[channels];
            maxValues = new double[channels];
            minLocations = new Point[channels];
            maxLocations = new Point[channels];
            for (int c = 0; c < channels; c++)
            {
                using (var ch = channels == 1 ? null : CvMat.ExtractChannel(c))
                {
                    OpenCvSharp.Cv2.MinMaxLoc(ch ?? CvMat, out double min, out double max, out OpenCvSharp.Point minLoc, out OpenCvSharp.Point maxLoc);
                    minValues[c] = min;
                    maxValues[c] = max;
                    minLocations[c] = new Point(minLoc.X, minLoc.Y);
                    maxLocations[c] = new Point(maxLoc.X, maxLoc.Y);
                }
            }
        }

        /// <summary>Draws a rectangle; a thickness below 0 fills it.</summary>
        public void Draw(Rectangle rect, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            OpenCvSharp.Cv2.Rectangle(CvMat, new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height), CvArrays.ToScalar(color), thickness, (OpenCvSharp.LineTypes)lineType, shift);
        }

        /// <summary>Draws an ellipse; a thickness below 0 fills it.</summary>
        public void Draw(Ellipse ellipse, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, int shift = 0)
        {
            var r = ellipse.RotatedRect;
            OpenCvSharp.Cv2.Ellipse(CvMat, new OpenCvSharp.RotatedRect(new OpenCvSharp.Point2f(r.Center.X, r.Center.Y), new OpenCvSharp.Size2f(r.Size.Width, r.Size.Height), r.Angle), CvArrays.ToScalar(color), thickness, (OpenCvSharp.LineTypes)lineType);
        }

        /// <summary>Draws the closed outline through the points; a thickness below 0 fills it.</summary>
        public void Draw(Point[] contour, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, Point offset = default(Point))
        {
            var pts = new OpenCvSharp.Point[contour.Length];
            for (int i = 0; i < contour.Length; i++)
            {
                pts[i] = new OpenCvSharp.Point(contour[i].X + offset.X, contour[i].Y + offset.Y);
            }

            if (thickness < 0)
            {
                OpenCvSharp.Cv2.FillPoly(CvMat, new[] { pts }, CvArrays.ToScalar(color), (OpenCvSharp.LineTypes)lineType);
            }
            else
            {
                OpenCvSharp.Cv2.Polylines(CvMat, new[] { pts }, true, CvArrays.ToScalar(color), thickness, (OpenCvSharp.LineTypes)lineType);
            }
        }

        /// <summary>Writes a text whose baseline starts at bottomLeft.</summary>
        public void Draw(string message, Point bottomLeft, FontFace fontFace, double fontScale, TColor color, int thickness = 1, LineType lineType = LineType.EightConnected, bool bottomLeftOrigin = false)
        {
            OpenCvSharp.Cv2.PutText(CvMat, message, new OpenCvSharp.Point(bottomLeft.X, bottomLeft.Y), (OpenCvSharp.HersheyFonts)fontFace, fontScale, CvArrays.ToScalar(color), thickness, (OpenCvSharp.LineTypes)lineType, bottomLeftOrigin);
        }

        /// <summary>Each value divided by scale, rounded and saturated to the depth.</summary>
        public static Image<TColor, TDepth> operator /(Image<TColor, TDepth> image, double scale)
        {
            return image * (1.0 / scale);
        }

        /// <summary>Each value multiplied by scale, rounded and saturated to the depth.</summary>
        public static Image<TColor, TDepth> operator *(Image<TColor, TDepth> image, double scale)
        {
            var dst = new OpenCvSharp.Mat();
            image.CvMat.ConvertTo(dst, image.CvMat.Type(), scale);
            return new Image<TColor, TDepth>(dst);
        }
    }
}
