/*
 * Provides the three-channel colour image behind the IImage interface: cropping, enhancement,
 * rotation, grey conversion, template matching, shape comparison and overlay drawing, all built on
 * Emgu CV calls. Every method reads the inherited CImage property, which holds the Bgr ushort
 * pixels. Each method either returns a new image or draws in place on the current one.
 * PixelMaxValue carries the value range of those pixels through every copy, resize and rotation,
 * and it scales colours and enhancement offsets. Compare runs a fixed sequence: crop both images,
 * enhance, optionally auto-contrast, then hand each active comparison setting to MainComparer.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.AutoContrast;
using BELNEREN.Core.Models.Comparers;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Enhancement;
using BELNEREN.Core.Models.Shape;
using BELNEREN.Core.Models.Transform;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Rectangle = System.Drawing.Rectangle;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.Image
{
    /// <summary>
    /// Colour variant of BaseImage with Channels fixed at 3; the pixels sit in the inherited CImage
    /// property as an Emgu Image of Bgr ushort.
    /// </summary>
    public class CImage : BaseImage
    {
        /// <summary>
        /// Goes through the copy constructor, so size, PixelMaxValue and pixel data come from
        /// CopyFrom.
        /// </summary>
        public override IImage Clone()
        {
            return new CImage(this);
        }

        /// <summary>
        /// Returns null rather than throwing whenever the rectangle is empty or reaches outside the
        /// image. With Width 640, a bound at X 600 and width 40 ends exactly at 640 and is
        /// accepted, while width 41 returns null.
        /// </summary>
        public override IImage CloneRectangle(Rectangle bound)
        {
            if (IsEmpty || bound.IsEmpty)
            {
                return null;
            }

            if (bound.X < 0 || bound.Y < 0)
            {
                return null;
            }

            if (bound.X + bound.Width > Width)
            {
                return null;
            }

            if (bound.Y + bound.Height > Height)
            {
                return null;
            }

            // The new image keeps this image's PixelMaxValue, and its pixels are the Emgu copy of
            // the bound region.
            return new CImage(bound.Width, bound.Height, PixelMaxValue)
            {
                Image = CImage?.Copy(bound)
            };
        }

        /// <summary>
        /// Finds where the template sits inside this image and turns that into an offset from
        /// templateLocation. The match location is read as relative to searchBound's corner. With
        /// searchBound.X 100, a match at X 30 and templateLocation.X 120, the offset is 100 + 30 -
        /// 120 = 10. If no pass scores above threshold, or either image is empty or not a CImage,
        /// the offset stays (0, 0).
        /// </summary>
        public override async Task<Transformation> CalculateTemplateTransformation(IImage template, Point templateLocation, Rectangle searchBound, double threshold)
        {
            var transformation = new Transformation();

            if (template is CImage ctemp && this is CImage csearch && template != null && !template.IsEmpty && !IsEmpty)
            {
                await Task.Run(() =>
                {
                    // Both images are converted to 8-bit Bgr copies before matching, and the
                    // copies are disposed when the block ends.
                    using (Image<Bgr, byte> temp = ctemp.CImage.Convert<Bgr, byte>())
                    using (Image<Bgr, byte> src = csearch.CImage.Convert<Bgr, byte>())
                    {
                        List<CPoint> offsets = new List<CPoint>();
                        // Sets the number of matching passes: two when DoubleCheckLink is on,
                        // otherwise one. The counter counts down, so the first of two passes uses
                        // CcorrNormed and the last pass always uses CcoeffNormed.
                        int maxCount = GeneralSettingsHelper.DoubleCheckLink ? 2 : 1;
                        while (maxCount > 0)
                        {                            
                            var methodType = TemplateMatchingType.Ccoeff;
                            if (maxCount == 1)
                            {
                                methodType = TemplateMatchingType.CcoeffNormed;
                            }

                            if (maxCount == 2)
                            {
                                methodType = TemplateMatchingType.CcorrNormed;
                            }

                            if (maxCount == 3)
                            {
                                methodType = TemplateMatchingType.SqdiffNormed;
                            }

                            using (var result = src.MatchTemplate(temp, methodType))
                            {
                                // Only the first channel's maximum and its location are used as
                                // the best match for this pass.
                                result.MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations);

                                double max = maxValues[0];

                                // A pass only adds an offset when its best score is strictly above
                                // threshold.
                                if (max > threshold)
                                {
                                    CPoint offset = new CPoint();
                                    var offsetX = 0;
                                    var offsetY = 0;
                                    var p = maxLocations[0];
                                    offsetX = searchBound.X + p.X - templateLocation.X;
                                    offsetY = searchBound.Y + p.Y - templateLocation.Y;

                                    // The next four checks replace the offset on an axis whenever
                                    // the moved template would start before or end past
                                    // searchBound.
                                    if (templateLocation.X + offsetX < searchBound.X)
                                    {
                                        offsetX = templateLocation.X - searchBound.X;
                                    }

                                    if (templateLocation.Y + offsetY < searchBound.Y)
                                    {
                                        offsetY = templateLocation.Y - searchBound.Y;
                                    }

                                    if (templateLocation.X + offsetX + template.Width > searchBound.X + searchBound.Width)
                                    {
                                        offsetX = searchBound.Width - template.Width;
                                    }

                                    if (templateLocation.Y + offsetY + template.Height > searchBound.Y + searchBound.Height)
                                    {
                                        offsetY = searchBound.Height - template.Height;
                                    }

                                    offset.Set(offsetX, offsetY);
                                    offsets.Add(offset);
                                }
                            }

                            maxCount--;
                        }

                        // Picks the X and the Y with the smallest absolute value separately, so
                        // with two passes the final X and Y can come from different passes. For
                        // offsets (5, -2) and (-3, 4), the result is (-3, -2).
                        var minX = int.MaxValue;
                        var minY = int.MaxValue;
                        foreach (var offset in offsets)
                        {
                            if (Math.Abs(offset.X) < Math.Abs(minX))
                                minX = offset.X;

                            if (Math.Abs(offset.Y) < Math.Abs(minY))
                                minY = offset.Y;
                        }

                        transformation.Offset = new CPoint(minX == int.MaxValue ? 0 : minX, minY == int.MaxValue ? 0 : minY);
                    }
                });
            }

            return transformation;
        }

        /// <summary>
        /// Returns a result object that always wraps the same belnerenResults list. Any early exit
        /// returns it empty and without a forced error. Because All is true for an empty list, a
        /// shape with no comparison settings also returns early.
        /// </summary>
        public override async Task<ShapeBELNERENResult> Compare(IImage capturedImage, IShape shape, List<IShape> shapeChilds, ShapeTransformation shapeTransformation, ShapeAutoContrast shapeAutoContrast)
        {
            BELNERENResults belnerenResults = new BELNERENResults();
            var results = new ShapeBELNERENResult(shape, belnerenResults);

            if (IsEmpty || shape == null || shape.IsEmpty || capturedImage == null || capturedImage.IsEmpty)
            {
                return results;
            }

            // Shapes are cut from both images with coordinates of this one, so the sizes must
            // match.
            if (Size != capturedImage.Size)
            {
                return results;
            }

            if (shape.ComparisonSettings.Settings.All(x => x.ComparisonType == ComparisonType.ExcludeFromComparison))
            {
                return results;
            }

            var bound = shape.Rectangle;

            // The source crop uses the shape's own rectangle. The captured crop uses that
            // rectangle moved by the shape transformation, so a shifted part in the captured image
            // is compared with the untouched reference region.
            using (var sourceShapeRec = CloneRectangle(bound))
            {
                if (sourceShapeRec == null)
                {
                    return results;
                }

                var transBound = bound.ApplayTransformationToRectangle(shapeTransformation?.Transformation);
                using (var capturedShapeRec = capturedImage?.CloneRectangle(transBound))
                {
                    if (capturedShapeRec == null)
                    {
                        return results;
                    }

                    // The true and false flags tell ApplyEnhancement which side this is: the
                    // "apply to all" switches decide whether the source gets the same filters,
                    // while the captured side always gets them.
                    using (var sourceShapeImage = sourceShapeRec.ApplyEnhancement(shape.ImageEnhancementThresholds, true))
                    using (var capturedShapeImage = capturedShapeRec.ApplyEnhancement(shape.ImageEnhancementThresholds, false))
                    {
                        if (shape.ImageEnhancementThresholds.AutoContrast)
                        {
                            // Auto contrast runs on both enhanced crops together, before any
                            // comparer sees them.
                            AutoContrastHelper.ApplyAutoContrast(sourceShapeImage, capturedShapeImage, shapeAutoContrast);
                        }

                        if (sourceShapeImage != null && capturedShapeImage != null)
                        {
                            using (var comparer = new MainComparer())
                            {
                                // Each non-excluded setting runs in order against the same pair of
                                // crops. All results go into the shared belnerenResults, which
                                // each comparer call also receives.
                                foreach (var cs in shape.ComparisonSettings.Settings)
                                {
                                    if (cs.ComparisonType == ComparisonType.ExcludeFromComparison)
                                    {
                                        continue;
                                    }

                                    var belnerenResult = await comparer.Compare(sourceShapeImage, capturedShapeImage, shape, shapeChilds, belnerenResults, bound, cs);
                                    if (belnerenResult == null)
                                    {
                                        // The comparison failed, so the shape does not pass.
                                        results.ForceSetError(true);
                                        continue;
                                    }
                                    belnerenResults.Results.Add(belnerenResult);
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Returns a new image and leaves this one untouched. Alpha and beta come from percentages:
        /// AlphaThreshold 20 gives a factor of 0.8, and BetaThreshold 10 with PixelMaxValue 65535
        /// gives an offset of 6553.5.
        /// </summary>
        public override IImage ApplyEnhancement(ImageEnhancementThresholds imageEnhancement, bool isSourceImage)
        {
            if (IsEmpty || imageEnhancement == null)
            {
                return Clone();
            }

            var alpha = (100 - imageEnhancement.AlphaThreshold) / 100d;
            var beta = imageEnhancement.BetaThreshold * PixelMaxValue / 100d;
            var noise = imageEnhancement.NoiseThreshold;
            // Gaussian smoothing needs an odd kernel, so an even value drops by one: 4 becomes 3,
            // and 0 becomes -1, which disables smoothing.
            if (noise % 2 == 0)
            {
                noise--;
            }

            // When no step would change anything, a plain clone is returned.
            if (alpha == 1 && beta <= 0 && noise <= 0 && !imageEnhancement.MedianNoiseFilter)
            {
                return Clone();
            }

            var img = Clone() as CImage;

            try
            {
                // On the source image, alpha and beta are applied only when ApplyAlphaAndBetaToAll
                // is set. The captured image always gets them.
                if (imageEnhancement.ApplyAlphaAndBetaToAll || !isSourceImage)
                {
                    if (alpha < 1 || beta > 0)
                    {
                        unsafe
                        {
                            if (img.DataPointer != IntPtr.Zero)
                            {
                                // Walks the buffer as Width * Height interleaved triples of
                                // ushort. Each channel value becomes value * alpha + beta, clamped
                                // only at PixelMaxValue. With alpha 0.8, beta 100 and value 1000,
                                // the result is 900.
                                ushort* inData = (ushort*)img.DataPointer;

                                for (int i = 0; i < img.Width * img.Height; i++)
                                {
                                    var rx = inData[i * 3] * alpha + beta;
                                    var ry = inData[i * 3 + 1] * alpha + beta;
                                    var rz = inData[i * 3 + 2] * alpha + beta;

                                    inData[i * 3] = (ushort)Math.Min(PixelMaxValue, rx);
                                    inData[i * 3 + 1] = (ushort)Math.Min(PixelMaxValue, ry);
                                    inData[i * 3 + 2] = (ushort)Math.Min(PixelMaxValue, rz);
                                }
                            }
                        }
                    }
                }

                if (imageEnhancement.ApplyMedianNoiseToAll || !isSourceImage)
                {
                    if (imageEnhancement.MedianNoiseFilter)
                    {
                        using (var newImage = new Image<Bgr, ushort>(img.Size))
                        {
                            // Uses a fixed 3x3 median, whatever NoiseThreshold holds. The filtered
                            // pixels are copied back through Bytes, so img keeps its own buffer.
                            CvInvoke.MedianBlur(img.Image, newImage, 3);
                            img.Bytes = newImage.Bytes;
                        }
                    }
                }

                if (imageEnhancement.ApplyNoiseToAll || !isSourceImage)
                {
                    if (noise > 0)
                    {
                        // Uses the odd kernel size computed above.
                        using (var temp = img.CImage.SmoothGaussian(noise))
                        {
                            img.Bytes = temp.Bytes;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the message is printed and img is returned with only the steps
                // that had finished before the failure.
                Console.WriteLine(ex.Message);
            }

            return img;
        }

        /// <summary>
        /// An angle of 0 returns a clone. Otherwise the uncovered area is filled with areaColor
        /// converted through PixelMaxValue.ToColor. The size of the new image is taken from the
        /// rotated result, because Emgu enlarges the canvas when crop is false.
        /// </summary>
        public override IImage Rotate(double angle, Color areaColor, bool crop)
        {
            if (IsEmpty || angle == 0)
            {
                return Clone();
            }

            var color = PixelMaxValue.ToColor(areaColor);

            var img = CImage.Rotate(angle, color, crop);

            return new CImage(img.Width, img.Height, PixelMaxValue) { Image = img };
        }

        /// <summary>
        /// Same as the angle overload, but rotates about rotationValue.Center with area
        /// interpolation. A null value or an angle of 0 returns a clone.
        /// </summary>
        public override IImage Rotate(RotationValue rotationValue, Color areaColor, bool crop)
        {
            if (IsEmpty || rotationValue == null || rotationValue.Angle == 0)
            {
                return Clone();
            }

            var color = PixelMaxValue.ToColor(areaColor);

            var img = CImage.Rotate(rotationValue.Angle, rotationValue.Center.ToPointF(), Inter.Area, color, crop);

            return new CImage(img.Width, img.Height, PixelMaxValue) { Image = img };
        }

        /// <summary>
        /// Already a colour image, so it only clones.
        /// </summary>
        public override IImage ToColor()
        {
            return Clone();
        }

        /// <summary>
        /// Always returns a GImage of the same size and PixelMaxValue. An empty image gives an
        /// empty GImage, and otherwise the pixels come from an Emgu grey conversion at ushort
        /// depth.
        /// </summary>
        public override IImage ToGray()
        {
            var img = new GImage(Width, Height, PixelMaxValue);

            if (IsEmpty)
            {
                return img;
            }

            using (var gimg = CImage.Convert<Gray, ushort>())
            {
                img.Bytes = gimg.Bytes;
            }

            return img;
        }

        public override IImage Resize(int width, int height)
        {
            // Area interpolation is used for resizing. If CImage is null, the new image gets a
            // null Image but still has the requested size.
            return new CImage(width, height, PixelMaxValue) { Image = CImage?.Resize(width, height, Inter.Area) };
        }

        /// <summary>
        /// Draws one shape's overlay onto this image in place. The shape and its points are first
        /// rescaled from originImageSize to this image's size, then optionally moved by the live
        /// transformation. After that come error cells, difference points, selection handles, the
        /// outline, the name and the score bar. Each transformation step replaces the local shape
        /// and keeps the caller's shape unchanged.
        /// </summary>
        public override void Draw(Size originImageSize, IShape shape, ShapeTransformation transformation, ShapeBELNERENResult result, bool livePreview, bool drawName, bool drawScore, bool isSelectedShape, bool drawOnlyErrorShapes = false)
        {
            if (IsEmpty || shape == null || shape.IsEmpty)
            {
                return;
            }

            var isError = result?.Error ?? false;
            var totalPoints = result?.TotalPoints ?? 0;
            var errorCells = result?.ErrorCells ?? new List<Cell>();
            var resultRate = result?.RateForSelectedSetting() ?? 0;
            var points = new List<CPoint>();

            if (shape.ComparisonSettings.SelectedSetting().ComparisonMethod.IsDrawErrorPoints())
            {
                points = result?.PointsForSelectedSetting() ?? new List<CPoint>();
            }

            // When the display size differs from the original size on either axis, the shape and
            // the error points are scaled by the same factor.
            var scale = MathHelper.CalculateFactor(Size, originImageSize);
            if (scale.X != 1 || scale.Y != 1)
            {
                var scaleTrans = new Transformation
                {
                    Scale = scale
                };
                shape = shape.ApplayTransformation(scaleTrans);
                points = points.Select(x => x.ApplyTransformation(scaleTrans)).ToList();
            }

            if (!drawOnlyErrorShapes && shape.IsLinkShape)
            {
                // Marks the search area of a link shape: a yellow rectangle enlarged by
                // MovementDistance. The line is 1 pixel when the overlay is scaled and 2 pixels
                // when it is not.
                var increasedBound = shape.IncreasedBound(shape.MovementDistance, 0, 0, Width, Height);
                CImage.Draw(increasedBound, PixelMaxValue.ToColor(Color.Yellow), scale.X != 1 || scale.Y != 1 ? 1 : 2, LineType.EightConnected);
            }

            if (transformation != null & livePreview && (shape.IsLinkShape || !shape.LinkedShapeID.IsEmpty()))
            {
                // Works on a clone of the transformation, so scaling its offset does not change
                // the caller's transformation.
                var transAgain = transformation.Transformation.Clone();
                transAgain.ApplayScaleToOffset(scale);
                shape = shape.ApplayTransformation(transAgain);
                points = points.Select(x => x.ApplyTransformation(transAgain)).ToList();
            }

            // In errors-only mode, a passing shape stops here, after any scaling and moving but
            // before anything is drawn.
            if (!isError && drawOnlyErrorShapes)
            {
                return;
            }

            var bound = shape.Rectangle;

            if (drawScore && isError)
            {
                //label score
                if (errorCells != null && errorCells.Count > 0)
                {
                    // Divides the shape into a Rows by Columns grid and fills each error cell.
                    // With a shape 100 wide and 4 columns, cells are 25 wide, so column 2 starts
                    // 50 pixels right of the bound.
                    var width = 1.0 * shape.Width / shape.Columns;
                    var height = 1.0 * shape.Height / shape.Rows;
                    foreach (var item in errorCells)
                    {
                        var sqrb = new Rectangle(bound.Left + (int)(item.Column * width), bound.Top + (int)(item.Row * height), (int)width, (int)height);
                        CImage.Draw(sqrb, PixelMaxValue.ToColor(shape.ErrorColor), -1, LineType.EightConnected);
                    }
                }
            }

            if (isSelectedShape & livePreview && result != null)
            {
                //draw difference location
                points?.ForEach(x =>
                {
                    // Each difference point is drawn as a 1x1 rectangle in PointColor.
                    CImage.Draw(new Rectangle(x.X, x.Y, 1, 1), PixelMaxValue.ToColor(shape.PointColor), 1, LineType.EightConnected);
                });
            }

            if (isSelectedShape)
            {
                // A selected shape gets a white outline at its bound and 10 pixels outside it,
                // with filled black handle rectangles from BoundRectangles.
                var offset = 10;
                var shapeColor = PixelMaxValue.ToColor(Color.White);
                var incBound = shape.IncreasedBound(offset, 0, 0, Width, Height);
                CImage.Draw(incBound, shapeColor);
                CImage.Draw(bound, shapeColor);
                shapeColor = PixelMaxValue.ToColor(Color.Black);
                shape.BoundRectangles(offset).ForEach(b =>
                {
                    CImage.Draw(b, shapeColor, -1, LineType.EightConnected);
                });
            }

            // The outline depends on the shape type: ellipse, rectangle or polygon. It uses
            // ErrorColor when the result failed and BorderColor otherwise.
            if (shape is Circle)
            {
                var cs = shape as Circle;
                CImage.Draw(new Ellipse(cs.Center.ToPointF(), new SizeF((float)cs.Width, (float)cs.Height), 0), PixelMaxValue.ToColor(isError ? shape.ErrorColor : shape.BorderColor));
            }

            if (shape is Shape.Rectangle)
            {
                var s = shape as Shape.Rectangle;
                CImage.Draw(s.Rectangle, PixelMaxValue.ToColor(isError ? shape.ErrorColor : shape.BorderColor));
            }

            if (shape is Polygon)
            {
                var cs = shape as Polygon;
                Point[] pts = new Point[cs.Points.Count];
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = cs.Points[i].ToPoint();
                }

                CImage.Draw(pts, PixelMaxValue.ToColor(isError ? shape.ErrorColor : shape.BorderColor), 1, LineType.EightConnected);
            }

            if (drawName)
            {
                //draw name
                CImage.Draw($"{shape.Number}-{shape.Name.FixUtf8Letters()}", shape.NameLocation.ToPoint(), FontFace.HersheyComplexSmall, shape.FontSize / 8.25, PixelMaxValue.ToColor(isError ? shape.ErrorColor : shape.TextColor), lineType: LineType.EightConnected);
            }

            if (drawScore)
            {
                // difference rect
                if (shape.ComparisonSettings.SelectedSetting().ComparisonType != ComparisonType.ExcludeFromComparison)
                {
                    // Draws a 5-pixel bar just below the shape. Its background is ErrorColor, or
                    // PassColor for CompareNotMatching settings, so the filled part drawn over it
                    // always shows the opposite colour.
                    var green = new Rectangle(bound.X, bound.Y + bound.Height, bound.Width, 5);
                    CImage.Draw(green, PixelMaxValue.ToColor(shape.ComparisonSettings.SelectedSetting().ComparisonType == ComparisonType.CompareNotMatching ? shape.PassColor : shape.ErrorColor), -1, LineType.EightConnected);

                    //show value
                    var key = new Point(green.X + green.Width / 2 - 15, green.Y + green.Height);

                    var p1 = new Point[3];
                    var p2 = new Point[3];
                    {
                        // The low and high limit markers sit at those percentages along the bar.
                        // With width 200 and a low ratio of 30, the marker is at bar X + 60.
                        p1[0] = new Point(green.X + green.Width * (shape.ComparisonSettings.SelectedSetting().ComparisonLowRatio) / 100, green.Y);
                        p2[0] = new Point(green.X + green.Width * (shape.ComparisonSettings.SelectedSetting().ComparisonHighRatio) / 100, green.Y);
                    }

                    // The filled part covers resultRate percent of the bar. With width 200 and
                    // resultRate 75, it is 150 pixels wide.
                    green.Width = green.Width * (resultRate) / 100;

                    CImage.Draw(green, PixelMaxValue.ToColor(shape.ComparisonSettings.SelectedSetting().ComparisonType == ComparisonType.CompareNotMatching ? shape.ErrorColor : shape.PassColor), -1, LineType.EightConnected);
                    // A 30x15 label box, centred under the bar, shows the rate padded to three
                    // characters. The box is ErrorColor or PassColor depending on the overall
                    // result.
                    CImage.Draw(new Rectangle(key.X, key.Y, 30, 15), PixelMaxValue.ToColor(isError ? shape.ErrorColor : shape.PassColor), -1, LineType.EightConnected);
                    CImage.Draw($"{resultRate.ToString().PadLeft(3, ' ')}", new Point(key.X + 3, key.Y + 12), FontFace.HersheyScriptSimplex, 0.45, PixelMaxValue.ToColor(Color.White), 1, LineType.EightConnected);

                    //draw limit arrow
                    p1[1] = new Point(p1[0].X - 3, p1[0].Y + 6);
                    p2[1] = new Point(p2[0].X - 3, p2[0].Y + 6);
                    p1[2] = new Point(p1[0].X + 3, p1[0].Y + 6);
                    p2[2] = new Point(p2[0].X + 3, p2[0].Y + 6);
                    CImage.Draw(p1, PixelMaxValue.ToColor(Color.Yellow), -1, LineType.EightConnected);
                    CImage.Draw(p2, PixelMaxValue.ToColor(Color.Orange), -1, LineType.EightConnected);
                }

                // When the result has no points, an X in ErrorColor is drawn across the bound,
                // shrunk by a quarter of its shorter side.
                if (totalPoints == 0)
                {
                    //draw small x
                    bound = shape.DecreasedBound(Math.Min(bound.Width, bound.Height) / 4, false);
                    CImage.Draw(new Point[] { new Point(bound.Left, bound.Top), new Point(bound.Right, bound.Bottom) }, PixelMaxValue.ToColor(shape.ErrorColor));
                    CImage.Draw(new Point[] { new Point(bound.Right, bound.Top), new Point(bound.Left, bound.Bottom) }, PixelMaxValue.ToColor(shape.ErrorColor));
                }
            }
        }

        /// <summary>
        /// Draws a 1-pixel outline in place, with the colour converted through PixelMaxValue.
        /// </summary>
        public override void Draw(Rectangle rec, Color color)
        {
            var sc = PixelMaxValue.ToColor(color);
            CImage.Draw(rec, sc, 1, LineType.EightConnected);
        }

        /// <summary>
        /// Converts to grey and returns the grey image's edge result. The temporary grey image is
        /// disposed after the call.
        /// </summary>
        public override IImage ToCannyEdge(double threshold)
        {
            using (var gImg = ToGray())
            {
                return gImg?.ToCannyEdge(threshold);
            }
        }

        /// <summary>
        /// Same pattern as the Canny method: converts to grey, delegates, then disposes the grey
        /// copy.
        /// </summary>
        public override IImage ToSobleEdge(double threshold)
        {
            using (var gImg = ToGray())
            {
                return gImg?.ToSobleEdge(threshold);
            }
        }

        /// <summary>
        /// An empty image yields a default AvgValue. Otherwise the Emgu Bgr average is passed on in
        /// red, green, blue order.
        /// </summary>
        public override AvgValue GetAverage()
        {
            if (IsEmpty) return new AvgValue();
            var avg = CImage.GetAverage();
            return new AvgValue(avg.Red, avg.Green, avg.Blue);
        }

        /// <summary>
        /// Returns the best normalised correlation score of img used as a template inside this
        /// image. It returns 0 when either image is empty or img is not a CImage. Both are matched
        /// as 8-bit Bgr copies.
        /// </summary>
        public override async Task<double> CompareFeatures(IImage img)
        {
            double max = 0;
            if (img is CImage ctemp && this is CImage csearch && img != null && !img.IsEmpty && !IsEmpty)
            {
                await Task.Run(() =>
                {
                    using (Image<Bgr, byte> fea1 = ctemp.CImage.Convert<Bgr, byte>())
                    using (Image<Bgr, byte> fea2 = csearch.CImage.Convert<Bgr, byte>())
                    {
                        using (var result = fea2.MatchTemplate(fea1, TemplateMatchingType.CcoeffNormed))
                        {
                            result.MinMax(out double[] minValues, out double[] maxValues, out Point[] minLocations, out Point[] maxLocations);

                            max = maxValues[0];
                        }
                    }
                });
            }

            return max;
        }

        /// <summary>
        /// Sets only size and range metadata. Callers assign Image afterwards, as the object
        /// initializers above do.
        /// </summary>
        public CImage(int width, int height, double pixelMaxValue)
        {
            PixelMaxValue = pixelMaxValue;
            Channels = 3;
            Width = width;
            Height = height;
        }

        public CImage(Size size, double pixelMaxValue)
        {
            PixelMaxValue = pixelMaxValue;
            Channels = 3;
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// Channels is set here, and everything else comes from CopyFrom on the given image.
        /// </summary>
        public CImage(CImage image)
        {
            Channels = 3;
            CopyFrom(image);
        }

        public CImage(string filePath, double pixelMaxValue)
        {
            Channels = 3;
            PixelMaxValue = pixelMaxValue;
            // The file is loaded at Bgr ushort depth through Emgu. Width and Height are then read
            // from the loaded pixels, not passed in.
            Image = new Image<Bgr, ushort>(filePath);
            Width = CImage.Width;
            Height = CImage.Height;
        }
    }
}
