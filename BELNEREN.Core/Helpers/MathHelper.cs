/*
 * Provides geometry on points and segments in image coordinates: sine and cosine in degrees with
 * caching, distance from a point to a line, segment intersection, the angle between two segments,
 * and a rotation center from two point pairs. Lines and their intersections come from AForge's
 * Line type, and an exception there is caught and turned into a neutral result such as 0, false,
 * null or the first point.
 */
using AForge;
using AForge.Math.Geometry;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using Point = AForge.Point;

namespace BELNEREN.Core.Helpers
{
    public static class MathHelper
    {
        /// <summary>
        /// Caches keyed by angle in degrees; every distinct angle asked for stays in them.
        /// </summary>
        static Dictionary<double, double> coss = new Dictionary<double, double>();
        static Dictionary<double, double> sins = new Dictionary<double, double>();

        public static double Cos(double a)
        {
            if (a < 0)
            {
                // One turn is added to a negative angle: -30 becomes 330 with the same result, and
                // -400 becomes -40.
                a = 360 + a;
            }
            if (coss.ContainsKey(a))
            {
                return coss[a];
            }
            else
            {
                var aR = a.ConvertToRadians();
                var result = Math.Cos(aR);
                coss.Add(a, result);
                return result;
            }
        }

        public static double Sin(double a)
        {
            if (a < 0)
            {
                a = 360 + a;
            }
            if (sins.ContainsKey(a))
            {
                return sins[a];
            }
            else
            {
                var aR = a.ConvertToRadians();
                var result = Math.Sin(aR);
                sins.Add(a, result);
                return result;
            }
        }

        public static decimal Distance(CPoint first, CPoint secound, CPoint thePoint)
        {
            var result = default(decimal);
            try
            {
                // Measures to the infinite line through both points, not to the segment between
                // them; if building the line fails, the result stays 0.
                Line l = Line.FromPoints(new Point(first.X, first.Y), new Point(secound.X, secound.Y));
                result = (decimal)l.DistanceToPoint(new Point(thePoint.X, thePoint.Y));
            }
            catch
            {
            }

            return result;
        }

        public static bool IsIntersect(CPoint first1, CPoint secound1, CPoint first2, CPoint secound2)
        {
            try
            {
                // The crossing of the two lines counts only where it lies on both segments.
                var p = IntersectPoint(first1, secound1, first2, secound2);
                return p != null && IsOnSegment(p.Value, first1, secound1) && IsOnSegment(p.Value, first2, secound2);
            }
            catch
            {
            }
            return false;
        }

        static bool IsOnSegment(PointF p, CPoint first, CPoint secound)
        {
            // A bounding-box test with half a pixel of slack, so a crossing that falls just
            // outside an end point or off a horizontal or vertical segment after rounding still
            // counts.
            return p.X >= Math.Min(first.X, secound.X) - 0.5 && p.X <= Math.Max(first.X, secound.X) + 0.5
                && p.Y >= Math.Min(first.Y, secound.Y) - 0.5 && p.Y <= Math.Max(first.Y, secound.Y) + 0.5;
        }

        public static PointF CalculateFactor(Size newSize, Size oldSize)
        {
            PointF factor = new PointF();
            // A new size of 800x600 over an old one of 400x300 gives (2, 2); an old side of zero
            // gives infinity or NaN rather than an exception.
            factor.X = (float)newSize.Width / oldSize.Width;
            factor.Y = (float)newSize.Height / oldSize.Height;
            return factor;
        }

        public static double CalculateAngle(CPoint first1, CPoint secound1, CPoint first2, CPoint secound2)
        {
            try
            {
                var l1 = secound1.X - first1.X;
                var l2 = secound1.Y - first1.Y;

                var l3 = secound2.X - first2.X;
                var l4 = secound2.Y - first2.Y;

                // Atan2 gets (dx, dy), so angles are measured from the Y axis; the difference is
                // the turn from the first segment to the second, not normalized, so it lies
                // between -360 and 360. For example, (0,0)-(10,0) then (0,0)-(0,10) gives 0 - 90 =
                // -90.
                var a1 = Math.Atan2(l1, l2);
                var a2 = Math.Atan2(l3, l4);

                return (a2 - a1).ConvertToDegree();
            }
            catch
            {
            }
            return 0;
        }

        public static CPoint CalculateRotationCenter(CPoint first1, CPoint secound1, CPoint first2, CPoint secound2)
        {
            try
            {
                // Slopes of the perpendicular bisectors of the segments from each point to its
                // moved position; the rotation center lies on both. A vertical joining segment
                // gives slope 0, and a horizontal one divides by zero and gives an infinite slope.
                var s1 = -1f / (1f * (first2.Y - first1.Y) / (first2.X - first1.X));
                var s2 = -1f / (1f * (secound2.Y - secound1.Y) / (secound2.X - secound1.X));

                var l1mX = (first1.X + first2.X) / 2f;
                var l1mY = (first1.Y + first2.Y) / 2f;
                var l2mX = (secound1.X + secound2.X) / 2f;
                var l2mY = (secound1.Y + secound2.Y) / 2f;

                // For an infinite slope the bisector is vertical, and the value passed as
                // intercept is its X, the midpoint's X.
                float l1c = float.IsInfinity(s1) ? l1mX : l1mY - (s1 * l1mX);

                float l2c = float.IsInfinity(s2) ? l2mX : l2mY - (s2 * l2mX);

                Line l1 = Line.FromSlopeIntercept(s1, l1c);
                Line l2 = Line.FromSlopeIntercept(s2, l2c);

                var pp = l1.GetIntersectionWith(l2);
                if (pp != null)
                {
                    // The center is truncated to whole pixels; when there is no intersection or an
                    // exception occurs, first1 is returned.
                    return new CPoint((int)pp.Value.X, (int)pp.Value.Y);
                }
            }
            catch
            {
            }
            return first1;
        }

        public static PointF? IntersectPoint(CPoint first1, CPoint secound1, CPoint first2, CPoint secound2)
        {
            try
            {
                // Works on lines, not segments, so the point may lie beyond either segment; the
                // result is null when there is no intersection or on failure.
                Line l1 = Line.FromPoints(new Point(first1.X, first1.Y), new Point(secound1.X, secound1.Y));
                var lP = l1.GetIntersectionWith(Line.FromPoints(new Point(first2.X, first2.Y), new Point(secound2.X, secound2.Y)));
                if (lP.HasValue)
                {
                    return new PointF(lP.Value.X, lP.Value.Y);
                }
            }
            catch
            {

            }
            return null;
        }
    }
}
