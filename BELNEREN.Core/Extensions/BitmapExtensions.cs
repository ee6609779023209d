/*
 * Draws a string onto an image in place using 12-point Arial and a solid brush of the given color,
 * with overloads for Bitmap and Image. Null or zero-size images are left untouched, and the
 * Graphics, Font and brush are disposed when drawing ends.
 */
using System.Drawing;

namespace BELNEREN.Core.Extensions
{
	public static class BitmapExtensions
	{
		public static void DrawText(this Bitmap bitmap, float x, float y, string text, Color color)
		{
			if (bitmap == null || bitmap.Size.IsEmpty) return;
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Font font = new Font("Arial", 12))
			using (SolidBrush brush = new SolidBrush(color))
			{
				g.DrawString(text, font, brush, x, y);
			}
		}

		public static void DrawText(this Image bitmap, float x, float y, string text, Color color)
		{
			if (bitmap == null || bitmap.Size.IsEmpty) return;
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Font font = new Font("Arial", 12))
			using (SolidBrush brush = new SolidBrush(color))
			{
				g.DrawString(text, font, brush, x, y);
			}
		}
	}
}
