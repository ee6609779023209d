/*
 * Wraps a one-channel 16-bit Emgu image and implements BaseImage's operations for it. Operations
 * that need colour data (template transformation, Compare, CompareFeatures and the shape overlay)
 * make colour copies with ToColor, hand the work to the colour implementation and dispose the
 * copies afterwards. Operations that produce an image return a new GImage with the same
 * PixelMaxValue, which the caller owns. Only ApplyEnhancement's working clone and the two Draw
 * methods write pixels in place.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.AutoContrast;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Transform;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.Image
{
    /// <summary>
    /// The one-channel (gray, 16-bit) sibling of CImage. Pixel work (enhancement, edges, rotation,
    /// resizing) runs on the gray data; matching, comparing and the overlay, which CImage does on
    /// colour data, run on a colour copy.
    /// </summary>
    public class GImage : BaseImage
    {
        public override IImage Clone()
        {
            return new GImage(this);
        }

        /// <summary>
        /// Returns null for an empty image or bound and for any bound that reaches outside the image.
        /// </summary>
        public override IImage CloneRectangle(Rectangle bound)
        {
            if (IsEmpty || bound.IsEmpty || bound.X < 0 || bound.Y < 0 || bound.X + bound.Width > Width || bound.Y + bound.Height > Height)
            {
                return null;
            }

            // The guard above keeps Copy inside the image. For example, on a 100x80 image the
            // bound (90, 0, 20, 10) ends at 110 > 100 and gives null. The result takes the bound's
            // size and keeps this image's pixel range.
            return new GImage(bound.Width, bound.Height, PixelMaxValue) { Image = GImage?.Copy(bound) };
        }

        public override async Task<Transformation> CalculateTemplateTransformation(IImage template, Point templateLocation, Rectangle searchBound, double threshold)
        {
            if (template == null || template.IsEmpty || IsEmpty)
            {
                return new Transformation();
            }

            // The await stays inside the using blocks so the colour copies live until the
            // comparison finishes. Returning the task without awaiting it would dispose them while
            // still in use.
            using (IImage search = ToColor())
            using (IImage ctemplate = template.ToColor())
            {
                return await search.CalculateTemplateTransformation(ctemplate, templateLocation, searchBound, threshold);
            }
        }

        public override async Task<ShapeBELNERENResult> Compare(IImage capturedImage, IShape shape, List<IShape> shapeChilds, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast)
        {
            // captured is null when capturedImage is null, and that null is passed on to the
            // colour Compare.
            using (IImage source = ToColor())
            using (IImage captured = capturedImage?.ToColor())
            {
                return await source.Compare(captured, shape, shapeChilds, shapeTransformation, shapeAutoContrast);
            }
        }

        /// <summary>
        /// The gray counterpart of CImage.ApplyEnhancement: contrast and brightness, then a 3x3
        /// median, then a Gaussian blur, each by the same rules.
        /// </summary>
        public override IImage ApplyEnhancement(ImageEnhancementThresholds imageEnhancement, bool isSourceImage)
        {
            if (IsEmpty || imageEnhancement == null)
            {
                return Clone();
            }

            // AlphaThreshold is a percentage of contrast removed, so 20 gives alpha 0.8.
            // BetaThreshold is a percentage of the pixel range added, so 10 with PixelMaxValue 255
            // gives beta 25.5.
            var alpha = (100 - imageEnhancement.AlphaThreshold) / 100d;
            var beta = imageEnhancement.BetaThreshold * PixelMaxValue / 100d;
            var noise = imageEnhancement.NoiseThreshold;
            // Gaussian kernel sizes must be odd, so 4 becomes 3. A threshold of 0 becomes -1,
            // which skips the blur step below.
            if (noise % 2 == 0)
            {
                noise--;
            }

            var img = Clone() as GImage;

            // A non-source image always gets this step. A source image gets it only when
            // ApplyAlphaAndBetaToAll is set. The median and blur steps follow the same rule.
            if (imageEnhancement.ApplyAlphaAndBetaToAll || !isSourceImage)
            {
                // With alpha 1 and beta 0 the loop would change nothing, so it is skipped.
                if (alpha < 1 || beta > 0)
                {
                    unsafe
                    {
                        if (img.DataPointer != IntPtr.Zero)
                        {
                            ushort* inData = (ushort*)img.DataPointer;
                            for (int i = 0; i < img.Width * img.Height; i++)
                            {
                                // Math.Min keeps the result inside the range before the ushort
                                // cast. For example, 240 * 0.8 + 25.5 = 217.5 is stored as 217.
                                inData[i] = (ushort)Math.Min(PixelMaxValue, inData[i] * alpha + beta);
                            }
                        }
                    }
                }
            }

            if ((imageEnhancement.ApplyMedianNoiseToAll || !isSourceImage) && imageEnhancement.MedianNoiseFilter)
            {
                // The median writes into a separate image of the same size, whose bytes then
                // replace the clone's.
                using (var newImage = new Image<Gray, ushort>(img.Size))
                {
                    CvInvoke.MedianBlur(img.Image, newImage, 3);
                    img.Bytes = newImage.Bytes;
                }
            }

            if ((imageEnhancement.ApplyNoiseToAll || !isSourceImage) && noise > 0)
            {
                using (var temp = img.GImage.SmoothGaussian(noise))
                {
                    img.Bytes = temp.Bytes;
                }
            }

            return img;
        }

        public override IImage Rotate(double angle, Color areaColor, bool crop)
        {
            if (IsEmpty || angle == 0)
            {
                return Clone();
            }

            // Corners uncovered by the rotation are filled with areaColor as a gray level. The new
            // image is sized from the rotated result, because without crop that size can differ
            // from this image's.
            var img = GImage.Rotate(angle, PixelMaxValue.ToGray(areaColor), crop);
            return new GImage(img.Width, img.Height, PixelMaxValue) { Image = img };
        }

        public override IImage Rotate(RotationValue rotationValue, Color areaColor, bool crop)
        {
            if (IsEmpty || rotationValue == null || rotationValue.Angle == 0)
            {
                return Clone();
            }

            // Rotates around rotationValue.Center with area interpolation instead of around the
            // image centre.
            var img = GImage.Rotate(rotationValue.Angle, rotationValue.Center.ToPointF(), Inter.Area, PixelMaxValue.ToGray(areaColor), crop);
            return new GImage(img.Width, img.Height, PixelMaxValue) { Image = img };
        }

        /// <summary>
        /// A colour image with the gray value in all three channels.
        /// </summary>
        public override IImage ToColor()
        {
            // An empty image still yields a CImage of the same size and range, not null.
            var img = new CImage(Width, Height, PixelMaxValue);
            if (IsEmpty)
            {
                return img;
            }

            using (var cimg = GImage.Convert<Bgr, ushort>())
            {
                img.Bytes = cimg.Bytes;
            }

            return img;
        }

        public override IImage ToGray()
        {
            // A copy, so callers can dispose the result just as they would a CImage's gray
            // conversion.
            return Clone();
        }

        public override IImage Resize(int width, int height)
        {
            // When there is no inner image, the result has the new size but no pixels.
            return new GImage(width, height, PixelMaxValue) { Image = GImage?.Resize(width, height, Inter.Area) };
        }

        /// <summary>
        /// Draws the overlay as CImage does, on a colour copy that is then turned back to gray.
        /// </summary>
        public override void Draw(Size originImageSize, IShape shape, ShapeTransformation transformation, ShapeBELNERENResult result, bool livePreview, bool drawName, bool drawScore, bool isSelectedShape, bool drawOnlyErrorShapes = false)
        {
            if (IsEmpty || shape == null || shape.IsEmpty)
            {
                return;
            }

            // Shape colours survive only as gray levels once the overlay is converted back. The
            // converted bytes replace this image's pixels.
            using (IImage color = ToColor())
            {
                color.Draw(originImageSize, shape, transformation, result, livePreview, drawName, drawScore, isSelectedShape, drawOnlyErrorShapes);
                using (IImage gray = color.ToGray())
                {
                    Bytes = gray.Bytes;
                }
            }
        }

        public override void Draw(Rectangle rec, Color color)
        {
            GImage.Draw(rec, PixelMaxValue.ToGray(color), 1, LineType.EightConnected);
        }

        /// <summary>
        /// Canny on an 8-bit copy; threshold is in this image's pixel range (about the image average
        /// works well), the linking threshold is half of it. Edges are PixelMaxValue, the rest 0.
        /// </summary>
        public override IImage ToCannyEdge(double threshold)
        {
            var img = new GImage(Width, Height, PixelMaxValue);
            if (IsEmpty)
            {
                return img;
            }

            // Canny runs on 8-bit data. For example, with PixelMaxValue 65535 the factor is about
            // 0.0039, so a threshold of 30000 becomes about 117, with 58 for linking. Scaling back
            // by 1/toByte turns edge value 255 into PixelMaxValue.
            double toByte = 255 / PixelMaxValue;
            using (var gray8 = GImage.ConvertScale<byte>(toByte, 0))
            using (var edges = gray8.Canny(threshold * toByte, threshold * toByte / 2))
            using (var edges16 = edges.ConvertScale<ushort>(1 / toByte, 0))
            {
                img.Bytes = edges16.Bytes;
            }

            return img;
        }

        /// <summary>
        /// Sobel gradient magnitude (3x3, divided by 4 so a full step edge gives about the step
        /// height). Magnitudes below threshold become 0, the rest are kept, capped at PixelMaxValue.
        /// Border pixels are 0.
        /// </summary>
        public override IImage ToSobleEdge(double threshold)
        {
            var img = new GImage(Width, Height, PixelMaxValue);
            // The loop below never writes the one-pixel border, so zeroing first leaves the border
            // at 0.
            img.SetZero();
            if (IsEmpty)
            {
                return img;
            }

            unsafe
            {
                ushort* s = (ushort*)DataPointer;
                ushort* d = (ushort*)img.DataPointer;
                int w = Width;
                // An image narrower or shorter than 3 pixels has no inner pixels and comes back
                // all zero.
                for (int y = 1; y < Height - 1; y++)
                {
                    for (int x = 1; x < w - 1; x++)
                    {
                        int i = y * w + x;
                        // gx is the right column minus the left column, and gy is the bottom row
                        // minus the top row, each weighted 1, 2, 1.
                        double gx = (s[i - w + 1] + 2 * s[i + 1] + s[i + w + 1]) - (s[i - w - 1] + 2 * s[i - 1] + s[i + w - 1]);
                        double gy = (s[i + w - 1] + 2 * s[i + w] + s[i + w + 1]) - (s[i - w - 1] + 2 * s[i - w] + s[i - w + 1]);
                        // For example, a vertical step from 0 to 100 gives gx = 400 and gy = 0, so
                        // m = 400 / 4 = 100.
                        double m = Math.Sqrt(gx * gx + gy * gy) / 4;
                        // Capping before the cast stops strong gradients on a full-range image
                        // from wrapping around.
                        d[i] = m < threshold ? (ushort)0 : (ushort)Math.Min(PixelMaxValue, m);
                    }
                }
            }

            return img;
        }

        public override AvgValue GetAverage()
        {
            if (IsEmpty) return new AvgValue();
            var avg = GImage.GetAverage();
            // The one gray intensity fills all three channels, so callers read it the same way as
            // a colour average.
            return new AvgValue(avg.Intensity, avg.Intensity, avg.Intensity);
        }

        public override async Task<double> CompareFeatures(IImage img)
        {
            if (img == null || img.IsEmpty || IsEmpty)
            {
                return 0;
            }

            using (IImage source = ToColor())
            using (IImage other = img.ToColor())
            {
                return await source.CompareFeatures(other);
            }
        }

        public GImage(int width, int height, double pixelMaxValue)
        {
            PixelMaxValue = pixelMaxValue;
            Channels = 1;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Channels is set before CopyFrom runs.
        /// </summary>
        public GImage(GImage image)
        {
            Channels = 1;
            CopyFrom(image);
        }

        /// <summary>
        /// Width and Height are read from the loaded file.
        /// </summary>
        public GImage(string filePath, double pixelMaxValue)
        {
            Channels = 1;
            PixelMaxValue = pixelMaxValue;
            Image = new Image<Gray, ushort>(filePath);
            Width = GImage.Width;
            Height = GImage.Height;
        }
    }
}
