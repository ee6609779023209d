using BELNEREN.Core.Extensions;
using Newtonsoft.Json;
using BELNEREN.Core.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Shape
{
    /// <summary>
    /// The class to identify a rectangle.
    /// </summary>
    /// <seealso cref="NormalShape" />
    public class Rectangle : NormalShape
    {
        private string name = null;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name { get { if (name == null) name = "Rectangle".T(); return name; } set => name = value; }

        /// <summary>
        /// Inidiactes whether the <see cref="BELNEREN.Core.Interfaces.IShape" /> contains a specific point.
        /// </summary>
        /// <param name="p">The point to check if it is contained in the <see cref="BELNEREN.Core.Interfaces.IShape" />.</param>
        /// <returns><c>true</c> if the points is contained, <c>false</c> otherwise.</returns>
        public override bool Contains(CPoint p)
        {
            // Edges count as inside: a point exactly on the right or bottom border (diff equal to
            // Width or Height) is contained, so the test covers Width+1 by Height+1 pixels.
            CPoint tlp = TopLeftPoint;
            int diffX = p.X - tlp.X;
            if (diffX < 0) return false;
            if (diffX > Width) return false;
            int diffY = p.Y - tlp.Y;
            if (diffY < 0) return false;
            if (diffY > Height) return false;
            return true;
        }

        /// <summary>
        /// Determines whether <see cref="BELNEREN.Core.Interfaces.IShape" /> contains the specified shape.
        /// </summary>
        /// <param name="shape">The shape to check if it is contained in the <see cref="BELNEREN.Core.Interfaces.IShape" />.</param>
        /// <returns><c>true</c> if the shape is entirely contained, <c>false</c> otherwise.</returns>
        public override bool Contains(Interfaces.IShape shape)
        {
            // Each branch checks only sample points of the other shape: for a circle its center
            // and bounding corners, for a polygon its vertices. A shape of any other type is
            // reported as contained.
            if (shape is Circle)
            {
                Circle c = shape as Circle;
                // All four corners of the circle's bounding box must be inside, so a circle counts
                // as contained only when its whole bounding box is.
                if (!Contains(c.Center)) return false;
                List<CPoint> ps = c.CornersPoints;
                foreach (var item in ps)
                {
                    if (!Contains(item)) return false;
                }
                return true;
            }
            if (shape is Rectangle)
            {
                Rectangle r = shape as Rectangle;
                List<CPoint> ps = r.CornersPoints;
                foreach (var item in ps)
                {
                    if (!Contains(item)) return false;
                }
                return true;
            }
            if (shape is Polygon)
            {
                Polygon p = shape as Polygon;
                foreach (var item in p.Points)
                {
                    if (!Contains(item)) return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Adds the point from GUI. Return true if the point should be added to the shape, false if it should just replace the selected one.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        public override bool AddPointFromGUI(CPoint p)
        {
            if (PointsLocked) return false;
            // The first two clicks add the two defining points; every later click moves the second
            // point, so a rectangle never holds more than two points from this path.
            var add = Points.Count < 2;
            if (add)
            {
                Points.Add(p.Clone());
            }
            else
            {
                Points[1].Set(p);
            }
            return add;
        }

        /// <summary>
        /// Determines whether the <see cref="NormalShape" /> intersects with the specified <see cref="BELNEREN.Core.Interfaces.IShape" />.
        /// </summary>
        /// <param name="shape">The <see cref="BELNEREN.Core.Interfaces.IShape" /> to check.</param>
        /// <returns><c>true</c> if intersected, <c>false</c> otherwise.</returns>
        public override bool Intersect(Interfaces.IShape shape)
        {
            // Full containment is not counted as an intersection, so a shape lying entirely inside
            // returns false; a shape holding this one entirely returns true.
            if (Contains(shape)) return false;
            if (shape.Contains(this)) return true;
            if (shape is Circle)
            {
                Circle c = shape as Circle;
                // Circle overlap is worked out by the circle, with this rectangle as the argument.
                return c.Intersect(this);
            }
            // The other rectangle's corners are tested first; one crossing this one with no corner
            // inside is found by the overlap of both spans.
            if (shape is Rectangle)
            {
                Rectangle rec = shape as Rectangle;
                List<CPoint> ps = rec.CornersPoints;
                foreach (var p in ps)
                {
                    if (Contains(p)) return true;
                }
                return rec.TopLeftPoint.X <= TopLeftPoint.X + Width && TopLeftPoint.X <= rec.TopLeftPoint.X + rec.Width
                    && rec.TopLeftPoint.Y <= TopLeftPoint.Y + Height && TopLeftPoint.Y <= rec.TopLeftPoint.Y + rec.Height;
            }
            if (shape is Polygon)
            {
                Polygon poly = shape as Polygon;
                foreach (var p in poly.Points)
                {
                    if (Contains(p)) return true;
                }
                // An empty polygon has no edges to test, and the loop below needs Points[0].
                if (poly.Points.Count == 0) return false;
                List<CPoint> cs = CornersPoints;
                var p1 = poly.Points[0];
                // p2 keeps the first vertex so the closing edge from the last vertex back to the
                // first can be tested after the loop.
                var p2 = poly.Points[0];
                bool res = false;
                foreach (CPoint p in poly.Points.Skip(1))
                {
                    // Each polygon edge from p1 to p is tested against the four sides of this
                    // rectangle, taken in corner order from top-left, clockwise.
                    res = (BELNEREN.Core.Helpers.MathHelper.IsIntersect(p1, p, cs[0], cs[1])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p1, p, cs[1], cs[2])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p1, p, cs[2], cs[3])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p1, p, cs[3], cs[0]));
                    if (res) return true;
                    p1 = p;
                }
                // After the loop p1 holds the last vertex, so this tests the closing edge of the
                // polygon.
                res = (BELNEREN.Core.Helpers.MathHelper.IsIntersect(p2, p1, cs[0], cs[1])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p2, p1, cs[1], cs[2])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p2, p1, cs[2], cs[3])
                        || BELNEREN.Core.Helpers.MathHelper.IsIntersect(p2, p1, cs[3], cs[0]));
                if (res) return true;
            }
            return false;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A <see cref="BELNEREN.Core.Interfaces.IShape" /> with the same set parameters.</returns>
        public override Interfaces.IShape Clone()
        {
            Rectangle res = new Rectangle();
            InternalCloneShape(res);
            return res;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return $"Rectangle:{Number} - {Name}, Location: {TopLeftPoint}, W ={Width} H= {Height}, ParentID: {ParentID}";
        }
    }
}
