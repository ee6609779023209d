/*
 * Moves a rectangle by a Transformation's offset, then scales it, and returns a new rectangle; a
 * null transformation returns an unchanged copy.
 */
using BELNEREN.Core.Models.Transform;
using System.Drawing;

namespace BELNEREN.Core.Extensions
{
	public static class RectangleExtensions
	{
		public static Rectangle ApplayTransformationToRectangle(this Rectangle rec, Transformation transformation)
		{
			Rectangle r = new Rectangle(rec.X, rec.Y, rec.Width, rec.Height);
			if (transformation == null) return r;
			r.Offset(transformation.Offset.X, transformation.Offset.Y);
			PointF scale = transformation.Scale;
			if (scale.X == 0) scale.X = 1;
			if (scale.Y == 0) scale.Y = 1;
			// The offset is applied before scaling, so it is scaled too: (10,20,100,50) with
			// offset (5,5) and scale 2 becomes (30,50,200,100). A zero scale axis counts as 1, and
			// the results are truncated to int.
			if (scale.X != 1 || scale.Y != 1)
			{
				r.X = (int)(r.X * scale.X);
				r.Y = (int)(r.Y * scale.Y);
				r.Width = (int)(r.Width * scale.X);
				r.Height = (int)(r.Height * scale.Y);
			}
			return r;
		}
	}
}
