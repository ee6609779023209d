/*
 * Holds an offset, a per-axis scale and a rotation for moving a shape, and can rescale its offset.
 */
using System;
using System.Drawing;

namespace BELNEREN.Core.Models.Transform
{
    public class Transformation : IDisposable
    {
        /// <summary>
        /// Only offset and scale are checked; a transformation holding just a rotation still counts
        /// as empty.
        /// </summary>
        public bool IsEmpty => Offset.IsEmpty && Scale.X == 1 && Scale.Y == 1;
        public Transformation Clone()
        {
            return new Transformation()
            {
                Offset = Offset.Clone(),
                Scale = new PointF(Scale.X, Scale.Y),
                RotationAngle = RotationAngle,
                RotationPoint = RotationPoint.Clone()
            };
        }

        public CPoint Offset { get; set; } = new CPoint(0, 0);
        public PointF Scale { get; set; } = new PointF(1.0f, 1.0f);
        public CPoint RotationPoint { get; set; } = new CPoint(0, 0);
        public float RotationAngle { get; set; } = 0;

        public void Dispose()
        {
        }

        /// <summary>
        /// Each offset component is multiplied and truncated toward zero: offset (10,-7) with
        /// factor (0.5,0.5) becomes (5,-3).
        /// </summary>
        public void ApplayScaleToOffset(PointF scaleFactore)
        {
            Offset = new CPoint((int)((Offset.X) * scaleFactore.X),(int)((Offset.Y) * scaleFactore.Y));
        }

    }

}
