// Stand-in for AForge.NET's AForge.Math.Geometry.Line, which no registry serves: an infinite straight
// line, written from what BELNEREN's MathHelper calls (FromPoints, FromSlopeIntercept, DistanceToPoint,
// GetIntersectionWith).
using System;

namespace AForge.Math.Geometry
{
    /// <summary>
    /// The line y = k * x + b; a vertical line has an infinite slope and keeps its x in the intercept.
    /// </summary>
    public sealed class Line
    {
        private readonly float k;
        private readonly float b;

        public bool IsVertical => float.IsInfinity(k);

        private Line(float slope, float intercept)
        {
            k = slope;
            b = intercept;
        }

        /// <summary>
        /// The line through two points; two equal points define no line.
        /// </summary>
        public static Line FromPoints(Point point1, Point point2)
        {
            if (point1.X == point2.X && point1.Y == point2.Y)
            {
                throw new ArgumentException("Start point of the line cannot be the same as its end point.");
            }

            if (point1.X == point2.X)
            {
                return new Line(float.PositiveInfinity, point1.X);
            }

            float slope = (point2.Y - point1.Y) / (point2.X - point1.X);
            return new Line(slope, point1.Y - slope * point1.X);
        }

        /// <summary>
        /// For an infinite slope the intercept is the line's x.
        /// </summary>
        public static Line FromSlopeIntercept(float slope, float intercept)
        {
            return new Line(float.IsInfinity(slope) ? float.PositiveInfinity : slope, intercept);
        }

        public float DistanceToPoint(Point point)
        {
            if (IsVertical)
            {
                return System.Math.Abs(point.X - b);
            }

            return (float)(System.Math.Abs(k * point.X - point.Y + b) / System.Math.Sqrt(k * k + 1));
        }

        /// <summary>
        /// Null for parallel lines; identical lines have no single intersection and throw.
        /// </summary>
        public Point? GetIntersectionWith(Line other)
        {
            if (k == other.k || (IsVertical && other.IsVertical))
            {
                if (b == other.b)
                {
                    throw new InvalidOperationException("Identical lines do not have an intersection point.");
                }

                return null;
            }

            if (IsVertical)
            {
                return new Point(b, other.k * b + other.b);
            }

            if (other.IsVertical)
            {
                return new Point(other.b, k * other.b + b);
            }

            float x = (other.b - b) / (k - other.k);
            return new Point(x, k * x + b);
        }
    }
}
