using BELNEREN.Core.Interfaces;
using System;
using System.IO;
using System.IO.Compression;

namespace BELNEREN.Core.Models.Image
{
    /// <summary>
    /// A reference image as it is saved with its scene: size, pixel range and the raw 3-channel
    /// 16-bit pixel bytes (kept compressed), with the brightness and key point descriptors that
    /// reference selection compares against a capture.
    /// </summary>
    public class ImageData : IDisposable
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double PixelMaxValue { get; set; } = 255;

        /// <summary>
        /// The pixel bytes, GZip-compressed.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// IImage.ImageBrightness() of the image.
        /// </summary>
        public double ImageBrightnes { get; set; }

        /// <summary>
        /// IImage.ComputeDescriptors() of the image; null when it has none.
        /// </summary>
        public ImageKeyPointsDescriptions KeyPointsDescriptions { get; set; }

        /// <summary>
        /// The raw pixel bytes (Width x Height x 3 ushorts), or null when none are stored.
        /// </summary>
        public byte[] GetData()
        {
            if (Data == null) return null;
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(new MemoryStream(Data), CompressionMode.Decompress))
                {
                    zip.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Stores the image with its brightness and descriptors. isDefaultImage tells the scene's
        /// default reference (true) from an alternate (false); both are stored the same way, since
        /// reference selection compares the capture against all of them.
        /// </summary>
        public void FillFromImage(IImage image, bool isDefaultImage)
        {
            if (image == null || image.IsEmpty) return;

            // Scenes rebuild their references as colour images, so gray images are stored as colour.
            IImage color = image.Channels == 3 ? image : image.ToColor();
            try
            {
                Width = color.Width;
                Height = color.Height;
                PixelMaxValue = color.PixelMaxValue;
                using (MemoryStream output = new MemoryStream())
                {
                    using (GZipStream zip = new GZipStream(output, CompressionLevel.Fastest, true))
                    {
                        byte[] bytes = color.Bytes;
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    Data = output.ToArray();
                }
                ImageBrightnes = color.ImageBrightness();
                KeyPointsDescriptions?.Dispose();
                KeyPointsDescriptions = color.ComputeDescriptors();
            }
            finally
            {
                if (!ReferenceEquals(color, image)) color.Dispose();
            }
        }

        /// <summary>
        /// Copies another image data into this one, in place.
        /// </summary>
        public void FillFromImageData(ImageData from)
        {
            if (from == null) return;
            Width = from.Width;
            Height = from.Height;
            PixelMaxValue = from.PixelMaxValue;
            Data = (byte[])from.Data?.Clone();
            ImageBrightnes = from.ImageBrightnes;
            KeyPointsDescriptions = from.KeyPointsDescriptions?.Clone();
        }

        public ImageData Clone()
        {
            ImageData data = new ImageData();
            data.FillFromImageData(this);
            return data;
        }

        public void Dispose()
        {
            Data = null;
            KeyPointsDescriptions?.Dispose();
            KeyPointsDescriptions = null;
        }
    }
}
