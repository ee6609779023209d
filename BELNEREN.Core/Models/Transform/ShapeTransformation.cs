/*
 * Pairs a shape with the transformation found for it, gives the shape's ID (an empty string when
 * there is no shape), and copies or disposes the transformation.
 */
using System;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Core.Models.Transform
{
    public class ShapeTransformation: IDisposable
    {
        public string ShapeID => Shape?.ID ?? "";

        private IShape Shape { get; }
        public Transformation Transformation { get; internal set; }


        public ShapeTransformation(IShape shape, Transformation transformation)
        {
            Shape = shape;
            Transformation = transformation;
        }

        /// <summary>
        /// The copy shares the same shape but gets its own cloned transformation.
        /// </summary>
        public ShapeTransformation Clone()
        {
            return new ShapeTransformation(Shape, Transformation.Clone());
        }

        public void Dispose()
        {
            Transformation?.Dispose();
        }
    }
}
