/*
 * Defines an ellipse-shaped shape whose width and height come from its points. Point containment
 * uses the normalized ellipse equation. Shape containment and intersection are built on that test:
 * the other shape's key points are probed, and each edge's distance from the center is compared
 * with the radius. Intersect first defers to both directions of Contains, so full nesting is
 * settled before any edge test. GUI input gives the circle at most two points, and later clicks
 * move the second one.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Models.Shape
{
    public class Circle : NormalShape
    {
        private string name = null;
        public override string Name
        {
            get
            {
                // The translated default name is computed once and cached; setting Name to null
                // makes the next read translate it again.
                if (name == null)
                {
                    name = "Circle".T();
                }

                return name;
            }
            set { name = value; }
        }

        /// <summary>
        /// Integer division, so a width of 7 gives a radius of 3.
        /// </summary>
        [JsonIgnore]
        public int RadiusW => Width / 2;

        [JsonIgnore]
        public int RadiusH => Height / 2;

        /// <summary>
        /// Normalized ellipse test: a point is inside when (dx/rw)² + (dy/rh)² is at most 1.
        /// </summary>
        public override bool Contains(CPoint p)
        {
            var center = Center;
            var radiusW = RadiusW;
            var radiusH = RadiusH;

            float p1 = p.X - center.X;
            float p2 = p.Y - center.Y;

            // Example: center (5,3), width 10, height 6, point (8,3): r = 9/25 = 0.36, so the
            // point is inside; points on the boundary (r = 1) count as inside too.
            var r = (float)(p1 * p1) / (radiusW * radiusW) + (float)(p2 * p2) / (radiusH * radiusH);

            if (r > 1)
            {
                return false;
            }

            return true;
        }

        public override bool Contains(IShape shape)
        {

            // The other circle counts as contained when its center and its four axis-end points
            // all pass the point test.
            if (shape is Circle)
            {
                Circle circle = shape as Circle;

                if (!Contains(circle.Center)) return false;
                if (!Contains(new CPoint(circle.Center.X + circle.RadiusW, circle.Center.Y))) return false;
                if (!Contains(new CPoint(circle.Center.X - circle.RadiusW, circle.Center.Y))) return false;
                if (!Contains(new CPoint(circle.Center.X, circle.Center.Y + circle.RadiusH))) return false;
                if (!Contains(new CPoint(circle.Center.X, circle.Center.Y - circle.RadiusH))) return false;
            }
            else if (shape is Rectangle)
            {
                Rectangle rec = shape as Rectangle;
                var corners = rec.CornersPoints;

                foreach (CPoint e in corners)
                {
                    if (!Contains(e))
                    {
                        return false;
                    }
                }
            }
            else if (shape is Polygon)
            {
                Polygon poly = shape as Polygon;

                foreach (CPoint p in poly.Points)
                {
                    if (!Contains(p))
                    {
                        return false;
                    }
                }
            }

            // Any shape type not handled above is reported as contained.
            return true;
        }


        public override bool Intersect(IShape shape)
        {

            // Containing the other shape is not treated as intersection; lying inside it is.
            if (Contains(shape)) return false;
            // If the other shape contains this circle, the two count as intersecting.
            if (shape.Contains(this)) return true;

            if (shape is Circle)
            {
                Circle c = shape as Circle;
                if (Contains(c.Center))
                {
                    return true;
                }

                int xD = Center.X - c.Center.X;
                int yD = Center.Y - c.Center.Y;

                // Example: centers (0,0) and (8,0) with RadiusW 5 and 4 give a distance of 8 < 9,
                // so they intersect. Only RadiusW enters this test.
                double distance = System.Math.Sqrt((xD * xD + yD * yD));

                if (distance < RadiusW + c.RadiusW)
                {
                    return true;
                }
            }
            else if (shape is Rectangle)
            {               
                Rectangle rec = shape as Rectangle;
                System.Collections.Generic.List<CPoint> points = rec.CornersPoints;

                foreach (CPoint p in points)
                {
                    if (Contains(p))
                    {
                        return true;
                    }
                }

                // Reads corners 0 to 3, so CornersPoints must hold at least four points; each
                // side's MathHelper.Distance to the center is compared with RadiusW.
                var d1 = MathHelper.Distance(points[0], points[1], Center);
                if (d1 < RadiusW)
                {
                    return true;
                }

                var d2 = MathHelper.Distance(points[1], points[2], Center);
                if (d2 < RadiusW)
                {
                    return true;
                }

                var d3 = MathHelper.Distance(points[2], points[3], Center);
                if (d3 < RadiusW)
                {
                    return true;
                }

                var d4 = MathHelper.Distance(points[3], points[0], Center);
                if (d4 < RadiusW)
                {
                    return true;
                }
            }
            else if (shape is Polygon)
            {
                Polygon poly = shape as Polygon;
                #region selbe wie oben
                foreach (CPoint p in poly.Points)
                {
                    if (Contains(p))
                    {
                        return true;
                    }
                }

                // Walks consecutive vertex pairs as edges; a polygon with no points has no edges
                // and gives false here.
                var p0 = poly.Points.GetEnumerator();

                if (!p0.MoveNext())
                {
                    return false;
                }

                var first = p0.Current;
                var last = first;
                var d = default(decimal);
                while (p0.MoveNext())
                {
                    var p = p0.Current;
                    d = MathHelper.Distance(last, p, Center);
                    if (d < RadiusW)
                    {
                        return true;
                    }

                    last = p;

                }

                // The closing edge from the last vertex back to the first.
                d = MathHelper.Distance(first, last, Center);
                if (d < RadiusW)
                {
                    return true;
                }
                #endregion
            }

            return false;
        }

        /// <summary>
        /// The first two GUI points are stored as copies; later points move the second stored
        /// point, and the method returns false for them.
        /// </summary>
        public override bool AddPointFromGUI(CPoint p)
        {
            if (PointsLocked) return false;

            bool retv = Points.Count < 2;

            if (retv)
            {
                Points.Add(p.Clone());
            }
            else
            {
                Points[1].Set(p);
            }

            return retv;
        }

        /// <summary>
        /// A new instance is passed to InternalCloneShape, so the copy keeps the Circle type.
        /// </summary>
        public override IShape Clone()
        {
            Circle c = new Circle();
            InternalCloneShape(c);
            return c;
        }

        public override string ToString()
        {
            return $"Circle:{Number} - {Name}, Center: {Center}, Rx ={RadiusW} Ry= {RadiusH}, ParentID: {ParentID}";
        }
    }
}
