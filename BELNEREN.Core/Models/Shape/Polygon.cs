/*
 * Defines a shape made of any number of vertices. Point containment uses even-odd ray casting.
 * Shape containment and intersection check the other shape's key points, then test edges against
 * each other through MathHelper.IsIntersect and MathHelper.Distance. Intersect settles full
 * nesting first through Contains in both directions. For circles it hands off to Circle.Intersect,
 * and for rectangles it can end in Rectangle.Intersect.
 */
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using System.Linq;
using System.Drawing;
using Newtonsoft.Json;

namespace BELNEREN.Core.Models.Shape
{
	public class Polygon : NormalShape
	{
		private string name = null;
        public override string Name
        {
            get
            {
                if(name == null)
                {
                    name = "Polygon".T();
                }

                return name;
            }
            set { name = value; }
        }

        /// <summary>
        /// Even-odd rule: each edge that straddles the point's Y and lies at or right of it flips
        /// the result. With fewer than three points the result is always false, since a two-point
        /// polygon tests its single segment twice.
        /// </summary>
        public override bool Contains(CPoint point)
		{
			int i, j;
			int len = Points.Count;
			bool oddNodes = false;
			for (i = 0, j = len - 1; i < len; j = i++)
			{
				// The straddle check guarantees the two Y values differ, so the division below
				// never divides by zero; it runs in integer arithmetic, so the crossing X is
				// truncated.
				if ((Points[i].Y >= point.Y) != (Points[j].Y >= point.Y))
				{
					if (point.X <=
						(Points[j].X - Points[i].X) * (point.Y - Points[i].Y) / (Points[j].Y - Points[i].Y) + Points[i].X)
					{

						oddNodes = !oddNodes;
					}
				}
			}
			return oddNodes;
		}

		public override bool Contains(IShape shape)
		{
			if (shape is Circle)
            {
				

                Circle c = shape as Circle;

                // A circle needs its center inside, and then every edge must be at least RadiusW
                // away from that center.
                if(!Contains(c.Center))
                {
                    return false;
                }

                // Foo distance calculatuion between the circle edge and the polygon.
                // Test circle edge to each side of the polygon to make sure the 
                // circel is inside of the polygon.
                var p0 = Points.GetEnumerator();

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
                    d = MathHelper.Distance(last, p, c.Center);
                    if (d < c.RadiusW)
                    {
                        return false;
                    }

                    last = p;        
                }

                // The closing edge from the last vertex back to the first is checked the same way.
                d = MathHelper.Distance(first, last, c.Center);
                if (d < c.RadiusW)
                {
                    return false;
                }
            }
            else if (shape is Rectangle)
            {
                Rectangle rec = shape as Rectangle;

                // Every rectangle corner must be inside, and then no polygon edge may cross a
                // rectangle side.
                var corners = rec.CornersPoints;

                foreach (CPoint e in corners)
                {
                    if (!Contains(e))
                    {
                        return false;
                    }
                }

                // A concave polygon can hold every corner while its notch crosses an edge.
                for (int i = 0, j = Points.Count - 1; i < Points.Count; j = i++)
                {
                    if (intersectWithRect(Points[j], Points[i], rec))
                    {
                        return false;
                    }
                }
            }
            else if (shape is Polygon)
            {
                Polygon poly = shape as Polygon;

                // The other polygon's vertices must all be inside, and none of its edges may cross
                // an edge of this polygon.
                foreach (CPoint p in poly.Points)
                {
                    if (!Contains(p))
                    {
                        return false;
                    }
                }

                for (int i = 0, j = poly.Points.Count - 1; i < poly.Points.Count; j = i++)
                {
                    if (intersectWithPolygon(poly.Points[j], poly.Points[i], this))
                    {
                        return false;
                    }
                }
            }

            // Any shape type not handled above is reported as contained.
            return true;
        }

        /// <summary>
        /// Tests one segment against the four sides built from corners 0-1, 1-2, 2-3 and 3-0, so
        /// CornersPoints must hold at least four points.
        /// </summary>
        private bool intersectWithRect(CPoint p1, CPoint p2, Rectangle rec)
        {
            var points = rec.CornersPoints ;

            if (MathHelper.IsIntersect(p1, p2, points[0], points[1]))
            {
                return true;
            }
            else if (MathHelper.IsIntersect(p1, p2, points[1], points[2]))
            {
                return true;
            }
            else if (MathHelper.IsIntersect(p1, p2, points[2], points[3]))
            {
                return true;
            }
            else if (MathHelper.IsIntersect(p1, p2, points[3], points[0]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests one segment against every edge of the given polygon, including the closing edge; a
        /// polygon with no points gives false.
        /// </summary>
        private bool intersectWithPolygon(CPoint p1, CPoint p2, Polygon polyg)
        {
            var p0 = polyg.Points.GetEnumerator();

            if (!p0.MoveNext())
            {
                return false;
            }

            var first = p0.Current;
            var last = first;
            while (p0.MoveNext())
            {
                var p = p0.Current;
                if (MathHelper.IsIntersect(p1, p2, last, p))
                {
                    return true;
                }

                last = p;

            }
            
            if (MathHelper.IsIntersect(p1, p2, first, last))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each GUI point is added as a copy with no upper limit, unless the points are locked.
        /// </summary>
        public override bool AddPointFromGUI(CPoint p)
        {
            if (PointsLocked) return false;

            Points.Add(p.Clone());

            return true;
        }

        public override bool Intersect(IShape shape)
        {

            // Containing the other shape is not reported as intersection; lying inside it is.
            if (Contains(shape)) return false;
            // If the other shape contains this polygon, the two count as intersecting.
            if (shape.Contains(this)) return true;

            if (shape is Circle)
            {
                Circle c = (shape as Circle);

                // Circle.Intersect handles polygons itself and calls only Contains on this
                // polygon, not Intersect, so there is no back-and-forth recursion.
                return c.Intersect(this);

            } 
            else if (shape is Rectangle)
            {
                Rectangle rec = (shape as Rectangle);

                var points = rec.CornersPoints;

                // A rectangle corner inside this polygon settles it; otherwise the rectangle's own
                // Intersect decides.
                foreach (CPoint p in rec.CornersPoints)
                {
                    if (Contains(p))
                    {
                        return true;
                    }
                }

                return rec.Intersect(this);
            }
            else if (shape is Polygon)
            {
                Polygon poly = shape as Polygon;
                // Only the other polygon's vertices are tested here. A polygon enclosing this one
                // is caught above.
                foreach (CPoint p in poly.Points)
                {
                    if (Contains(p))
                        return true;
                }

                // Each edge of this polygon, including the closing edge, is tested against all
                // edges of the other polygon; a polygon with no points gives false.
                var p0 = Points.GetEnumerator();

                if (!p0.MoveNext())
                {
                    return false;
                }

                var first = p0.Current;
                var last = first;
                while (p0.MoveNext())
                {
                    var p = p0.Current;
                    if (intersectWithPolygon(last, p, poly))
                    {
                        return true;
                    }

                    last = p;

                }

                if (intersectWithPolygon(first, last, poly))
                {
                    return true;
                }
            }

            return false;
        }

        public override IShape Clone()
        {
            Polygon p = new Polygon();
            InternalCloneShape(p);
            return p;
        }

        public override string ToString()
        {
            return $"Polygon:{Number} - {Name}, Points Count: {Points.Count}, ParentID:{ParentID}";
        }
    }
}
