/*
 * Works on lists of IShape: it finds a shape's linked partner, finds the first overlapping pair,
 * and converts between one mixed list and separate lists of circles, rectangles and polygons.
 * MergeShapes refills a caller's list in place, and the Find methods split it back out by runtime
 * type.
 */
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Shape;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.Core.Helpers
{
    public static class ShapeHelper
    {
        public static IShape FindLinkShape(IShape shape, List<IShape> shapes)
        {
            if (!string.IsNullOrEmpty(shape.LinkedShapeID))
            {
                // A missing link gives null, and SingleOrDefault throws if more than one link
                // shape has that ID.
                return shapes.SingleOrDefault(x => x.IsLinkShape && shape.LinkedShapeID == x.ID);
            }

            return null;
        }

        public static List<IShape> FindIntersection(List<IShape> shapes)
        {
            var result = new List<IShape>();
            var count = shapes.Count;

            if (count >= 2)
            {
                // Checks each unordered pair once, i before j, and stops at the first overlap;
                // with three shapes the order is (0,1), (0,2), (1,2). The result holds that pair
                // or is empty.
                for (int i = 0; i <= count - 2; i++)
                {
                    for (int j = i + 1; j <= count - 1; j++)
                    {
                        if (shapes[i].Intersect(shapes[j]))
                        {
                            result.Add(shapes[i]);
                            result.Add(shapes[j]);
                            return result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Because of ref, a null list is replaced with a new one; an existing list is cleared and
        /// refilled, so other references to it see the new contents. Order is circles, rectangles,
        /// then polygons, and null inputs add nothing.
        /// </summary>
        public static void MergeShapes(ref List<IShape> shapes, List<Circle> circles, List<Rectangle> rectangles, List<Polygon> polygons)
        {
            if (shapes == null)
            {
                shapes = new List<IShape>();
            }

            shapes.Clear();
            shapes.AddRange(circles ?? new List<Circle>());
            shapes.AddRange(rectangles ?? new List<Rectangle>());
            shapes.AddRange(polygons ?? new List<Polygon>());
        }

        public static List<Circle> FindCircles(List<IShape> shapes)
        {
            var result = new List<Circle>();
            // The type test also matches subclasses of Circle; the same holds in the two methods
            // below.
            result.AddRange(shapes.Where(x => x is Circle).Cast<Circle>());
            return result;
        }


        public static List<Rectangle> FindRectangles(List<IShape> shapes)
        {
            var result = new List<Rectangle>();
            result.AddRange(shapes.Where(x => x is Rectangle).Cast<Rectangle>());
            return result;
        }

        public static List<Polygon> FindPolygons(List<IShape> shapes)
        {
            var result = new List<Polygon>();
            result.AddRange(shapes.Where(x => x is Polygon).Cast<Polygon>());
            return result;
        }
    }
}
