using BELNEREN.Core.Models.Transform;
using System;
using System.Drawing;

namespace BELNEREN.Core.Models
{
    /// <summary>
    /// A mutable integer point: shape points are edited in place and saved to JSON. Two points are
    /// equal when their coordinates are.
    /// </summary>
    public class CPoint
    {
        public int X { get; set; }
        public int Y { get; set; }

        /// <summary>
        /// A point at the origin, which also means "no offset".
        /// </summary>
        public bool IsEmpty => X == 0 && Y == 0;

        public CPoint() { }

        public CPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void Set(int x, int y)
        {
            X = x;
            Y = y;
        }

        public void Set(CPoint p)
        {
            X = p.X;
            Y = p.Y;
        }

        public void Offset(int dx, int dy)
        {
            X += dx;
            Y += dy;
        }

        public void Offset(CPoint p)
        {
            Offset(p.X, p.Y);
        }

        /// <summary>
        /// Coordinates are truncated toward zero: (5,-3) scaled by 1.5 becomes (7,-4).
        /// </summary>
        public void Scale(PointF factor)
        {
            X = (int)(X * factor.X);
            Y = (int)(Y * factor.Y);
        }

        /// <summary>
        /// Moves the point by (dx, dy) when the moved point stays inside bound (edges included) and
        /// returns whether it does. With apply false the point is only tested; with apply true a move
        /// that would leave bound is clamped to its edge.
        /// </summary>
        public bool OffsetInsideBounds(int dx, int dy, Rectangle bound, bool apply)
        {
            int nx = X + dx;
            int ny = Y + dy;
            bool inside = nx >= bound.Left && nx <= bound.Right && ny >= bound.Top && ny <= bound.Bottom;
            if (apply)
            {
                X = Math.Max(bound.Left, Math.Min(bound.Right, nx));
                Y = Math.Max(bound.Top, Math.Min(bound.Bottom, ny));
            }
            return inside;
        }

        /// <summary>
        /// Returns a new point: offset first, then scale, as shapes apply a transformation. A scale of
        /// zero on an axis counts as 1.
        /// </summary>
        public CPoint ApplyTransformation(Transformation transformation)
        {
            CPoint p = Clone();
            if (transformation == null) return p;
            PointF scale = transformation.Scale;
            if (scale.X == 0) scale.X = 1;
            if (scale.Y == 0) scale.Y = 1;
            if (transformation.Offset != null) p.Offset(transformation.Offset);
            if (scale.X != 1 || scale.Y != 1) p.Scale(scale);
            return p;
        }

        public CPoint Clone() => new CPoint(X, Y);

        public Point ToPoint() => new Point(X, Y);

        public PointF ToPointF() => new PointF(X, Y);

        public override bool Equals(object obj) => obj is CPoint p && p.X == X && p.Y == Y;

        public override int GetHashCode() => (X * 397) ^ Y;

        public static bool operator ==(CPoint a, CPoint b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(CPoint a, CPoint b) => !(a == b);

        public override string ToString() => $"{X},{Y}";
    }
}
