/*
 * Numeric helpers that convert degrees and radians by π/180, rescale an 8-bit Color into a range
 * ending at max, and compute per-thousand rates.
 */
using Emgu.CV.Structure;
using System.Drawing;

namespace BELNEREN.Core.Extensions
{
	public static class DoubleExtensions
	{
		public static double ConvertToRadians(this double angle)
		{
			return (0.017453292519943295) * angle;
		}

		public static double ConvertToDegree(this double angle)
		{
			return angle / 0.017453292519943295;
		}

		public static Bgr ToColor(this double max, Color color)
		{
			// Each channel is rescaled from 0–255 to 0–max; with max 4095, R=255 becomes 4095.
			return new Bgr((color.B * max) / 255, (color.G * max) / 255, (color.R * max) / 255);
		}

		public static Gray ToGray(this double max, Color color)
		{
			Bgr bgr = max.ToColor(color);
			double gray = bgr.Red * 0.3 + bgr.Green * 0.59 + bgr.Blue * 0.11;
			return new Gray(gray);
		}

		public static double ToRate(this double max, double sensitivity)
		{
			// Sensitivity is taken per thousand of max, so 50 on a max of 255 gives 12.75.
			return sensitivity * max / 1000;
		}
	}
}
