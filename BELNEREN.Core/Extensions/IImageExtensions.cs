/*
 * Copies pixel data from another IImage, a raw byte array or a Bitmap into a destination passed by
 * ref. The destination is reused when its channel count already fits. Otherwise the old image is
 * disposed and replaced by a GImage for one channel or a CImage for more, then filled through
 * CopyFrom. Callers must keep using the ref variable afterwards, because it may now point to a new
 * object or to null.
 */
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Image;
using System.Drawing;

namespace BELNEREN.Core.Extensions
{
	public static class IImageExtensions
	{
		/// <summary>
		/// A null source disposes and clears the destination. A null destination gets a Clone of
		/// the source rather than a freshly built image.
		/// </summary>
		public static void CopyFromImageTo(this IImage source, ref IImage destenation)
		{
			if (destenation == null && source == null)
			{
				destenation = null;
				return;
			}

			if (source == null && destenation != null)
			{
				destenation?.Dispose();
				destenation = null;
				return;
			}

			if (destenation == null && source != null)
			{
				destenation = source?.Clone();
				return;
			}

			// Only the channel count decides replacement; a destination with matching channels is
			// kept and handed the source through CopyFrom as is.
			if (destenation.Channels != source.Channels)
			{
				destenation.Dispose();
				destenation = null;
				if (source.Channels == 1)
				{
					destenation = new GImage(source.Width, source.Height, source.PixelMaxValue);
				}
				else
				{
					destenation = new CImage(source.Width, source.Height, source.PixelMaxValue);
				}
			}

			destenation.CopyFrom(source);
		}

		/// <summary>
		/// Unlike the other two methods, this one has no null-source case. The bytes go to CopyFrom
		/// with width, height and pixelMaxValue even when the destination is reused.
		/// </summary>
		public static void CopyFromBytesTo(this byte[] bytes, int width, int height, int channels, double pixelMaxValue, ref IImage destenation)
		{
			if (destenation == null)
			{
				if (channels == 1)
				{
					destenation = new GImage(width, height, pixelMaxValue);
				}
				else
				{
					destenation = new CImage(width, height, pixelMaxValue);
				}
			}
			else
			{
				if (destenation.Channels != channels)
				{
					destenation.Dispose();
					destenation = null;
					if (channels == 1)
					{
						destenation = new GImage(width, height, pixelMaxValue);
					}
					else
					{
						destenation = new CImage(width, height, pixelMaxValue);
					}
				}
			}
			destenation.CopyFrom(width, height, pixelMaxValue, bytes);
		}

		/// <summary>
		/// The channel count comes from the caller, not from the bitmap, and every image created
		/// here uses 255 as its pixel maximum.
		/// </summary>
		public static void CopyFromBitmapTo(this Bitmap source, int channels, ref IImage destenation)
		{
			if (destenation == null && source == null)
			{
				destenation = null;
				return;
			}

			if (source == null && destenation != null)
			{
				destenation?.Dispose();
				destenation = null;
				return;
			}

			if (destenation == null && source != null)
			{
				if (channels == 1)
				{
					destenation = new GImage(source.Width, source.Height, 255);
				}
				else
				{
					destenation = new CImage(source.Width, source.Height, 255);
				}
				destenation.CopyFrom(source);
				return;
			}

			if (destenation.Channels != channels)
			{
				destenation.Dispose();
				destenation = null;
				if (channels == 1)
				{
					destenation = new GImage(source.Width, source.Height, 255);
				}
				else
				{
					destenation = new CImage(source.Width, source.Height, 255);
				}
			}

			destenation.CopyFrom(source);
		}
	}
}
