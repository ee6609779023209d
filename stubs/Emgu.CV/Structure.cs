// Stands in for Emgu.CV's structures (Emgu.CV.Structure): colours, ranges, term criteria, matches and ellipses,
// only those BELNEREN uses. Colours carry their values as an MCvScalar, the way OpenCvSharp's Scalar does.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    /// <summary>A colour type of an image: its channel values as a scalar.</summary>
    public interface IColor
    {
        MCvScalar MCvScalar { get; set; }
    }

    /// <summary>Up to four double values.</summary>
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal OpenCvSharp.Scalar ToScalar()
        {
            return new OpenCvSharp.Scalar(V0, V1, V2, V3);
        }

        internal static MCvScalar FromScalar(OpenCvSharp.Scalar s)
        {
            return new MCvScalar(s.Val0, s.Val1, s.Val2, s.Val3);
        }
    }

    /// <summary>One channel: the intensity.</summary>
    public struct Gray : IColor
    {
        private MCvScalar scalar;

        public Gray(double intensity)
        {
            scalar = new MCvScalar(intensity);
        }

        public double Intensity { get { return scalar.V0; } set { scalar.V0 = value; } }

        public MCvScalar MCvScalar { get { return scalar; } set { scalar = value; } }
    }

    /// <summary>Three channels in the order blue, green, red.</summary>
    public struct Bgr : IColor
    {
        private MCvScalar scalar;

        public Bgr(double blue, double green, double red)
        {
            scalar = new MCvScalar(blue, green, red);
        }

        public double Blue { get { return scalar.V0; } set { scalar.V0 = value; } }

        public double Green { get { return scalar.V1; } set { scalar.V1 = value; } }

        public double Red { get { return scalar.V2; } set { scalar.V2 = value; } }

        public MCvScalar MCvScalar { get { return scalar; } set { scalar = value; } }
    }

    /// <summary>Three channels in the order red, green, blue: only named by an unused alias in ColorComparer.</summary>
    public struct Rgb : IColor
    {
        public MCvScalar MCvScalar { get; set; }
    }

    /// <summary>Three channels: hue, saturation, value (8-bit images: hue 0..180, the others 0..255).</summary>
    public struct Hsv : IColor
    {
        private MCvScalar scalar;

        public double Value { get { return scalar.V2; } set { scalar.V2 = value; } }

        public MCvScalar MCvScalar { get { return scalar; } set { scalar = value; } }
    }

    /// <summary>A value range [Min, Max) of a histogram.</summary>
    public struct RangeF
    {
        public RangeF(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Min { get; set; }

        public float Max { get; set; }
    }

    /// <summary>When an iterative algorithm stops: after MaxIter iterations or once the change is below Epsilon.</summary>
    public struct MCvTermCriteria
    {
        public int Type;
        public int MaxIter;
        public double Epsilon;

        public MCvTermCriteria(int maxIteration, double eps)
        {
            Type = (int)(OpenCvSharp.CriteriaTypes.MaxIter | OpenCvSharp.CriteriaTypes.Eps);
            MaxIter = maxIteration;
            Epsilon = eps;
        }

        internal OpenCvSharp.TermCriteria ToTermCriteria()
        {
            return new OpenCvSharp.TermCriteria((OpenCvSharp.CriteriaTypes)Type, MaxIter, Epsilon);
        }

        internal static MCvTermCriteria FromTermCriteria(OpenCvSharp.TermCriteria t)
        {
            return new MCvTermCriteria { Type = (int)t.Type, MaxIter = t.MaxCount, Epsilon = t.Epsilon };
        }
    }

    /// <summary>An ellipse given by its box: centre, size (width, height) and angle in degrees.</summary>
    public struct Ellipse
    {
        public Ellipse(PointF center, SizeF size, float angle)
        {
            RotatedRect = new RotatedRect(center, size, angle);
        }

        public RotatedRect RotatedRect { get; set; }
    }

    /// <summary>A rotated box.</summary>
    public struct RotatedRect
    {
        public PointF Center;
        public SizeF Size;
        public float Angle;

        public RotatedRect(PointF center, SizeF size, float angle)
        {
            Center = center;
            Size = size;
            Angle = angle;
        }
    }

    /// <summary>One descriptor match.</summary>
    public struct MDMatch
    {
        public int QueryIdx;
        public int TrainIdx;
        public int ImgIdx;
        public float Distance;
    }

    /// <summary>The header of an image: where its pixels are.</summary>
    public struct MIplImage
    {
        public IntPtr ImageData;
    }
}
