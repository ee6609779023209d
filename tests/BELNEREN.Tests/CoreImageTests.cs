/*
 * Builds textured pictures with GDI+, turns them into IImage objects, and checks image operations,
 * scene comparisons, shape editing and model-based comparers against what those pictures must
 * give. Most tests follow the same path: Picture draws a seeded texture and any defect, Img copies
 * it into a three-channel image, and Shape and Scene put Rectangle, Circle and Polygon shapes onto
 * a CameraScene. Compare then runs the scene's asynchronous comparison, waits for its callback and
 * keys LastShapesComparisonResults by shape name, which Name<T> supplies. The tests change static
 * state, namely GeneralSettingsHelper.GeneralSettings and BELNEREN.DeepLearning.Config, and the
 * class sits in the "Core settings" collection, so xUnit runs it apart from other classes in that
 * collection.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.AutoContrast;
using BELNEREN.Core.Models.Barcode;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparers;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Filter;
using BELNEREN.Core.Models.Image;
using BELNEREN.Core.Models.Transform;
using BELNEREN.DeepLearning.Helpers;
using BELNEREN.DeepLearning.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Shp = BELNEREN.Core.Models.Shape;

namespace BELNEREN.Tests
{
    /// <summary>Core image tests on pictures made here: images, scene comparison, link/auto-contrast/rotation, barcodes, reference selection, shape editing.</summary>
    [Collection("Core settings")]
    public class CoreImageTests
    {
        #region Pictures, shapes and scenes
        /// <summary>
        /// Size of every generated picture; CaptureOfAnotherSizeIsNotCompared halves both to get a
        /// capture that does not match the reference.
        /// </summary>
        const int W = 320, H = 240;

        /// <summary>A textured picture (coloured dots on a blue-gray ground); draw adds a defect, move shifts or turns the texture.</summary>
        static Bitmap Picture(int seed = 7, Action<Graphics> draw = null, Action<Graphics> move = null)
        {
            // The caller owns the returned bitmap; Img takes it over and disposes it after
            // copying.
            var bmp = new Bitmap(W, H);
            // A fixed seed gives the same dots each time, so Picture() twice gives identical
            // images and the reference and a clean capture match exactly, while seeds 8, 9 and 10
            // give different textures.
            var rnd = new Random(seed);
            using (var g = Graphics.FromImage(bmp))
            {
                // The ground is cleared before move runs, so a transform shifts or turns only the
                // dots drawn after it.
                g.Clear(Color.FromArgb(90, 110, 130));
                move?.Invoke(g);
                // Each dot draws four random values in a fixed order: colour, position and a size
                // of 3 to 10 pixels, because 3 + Next(8) gives 3..10. Changing that order or the
                // count of 3000 changes every picture, and with it the thresholds the tests depend
                // on.
                for (int i = 0; i < 3000; i++)
                {
                    using (var b = new SolidBrush(Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256))))
                        g.FillEllipse(b, rnd.Next(W), rnd.Next(H), 3 + rnd.Next(8), 3 + rnd.Next(8));
                }
                // Resetting here makes draw use unmoved picture coordinates, so a defect lands at
                // the same place even in a shifted or rotated picture.
                g.ResetTransform();
                // The defect is drawn last so it covers the dots below it.
                draw?.Invoke(g);
            }
            return bmp;
        }

        /// <summary>
        /// Copies the bitmap into a three-channel IImage and disposes the bitmap, so callers must
        /// not use it afterwards.
        /// </summary>
        static IImage Img(Bitmap bmp)
        {
            IImage img = null;
            using (bmp) bmp.CopyFromBitmapTo(3, ref img);
            return img;
        }

        /// <summary>
        /// A black 50 by 50 square covering 50..100 on both axes: inside the Rectangle shape
        /// (20..150), clear of the Circle (x from 170) and the Polygon (y from 170), and centred on
        /// (75, 75).
        /// </summary>
        static Action<Graphics> Defect => g => g.FillRectangle(Brushes.Black, 50, 50, 50, 50);

        /// <summary>
        /// The ints come as x, y pairs, each given to AddPointFromGUI just as a click would be, so
        /// xy must hold an even count or xy[i + 1] throws. The one added setting is why Settings[0]
        /// always exists in these tests.
        /// </summary>
        static T Shape<T>(ComparisonMethod method, params int[] xy) where T : Shp.Shape, new()
        {
            var s = new T();
            for (int i = 0; i < xy.Length; i += 2) s.AddPointFromGUI(new CPoint(xy[i], xy[i + 1]));
            s.ComparisonSettings.Settings.Add(new BELNERENSetting() { ComparisonMethod = method });
            return s;
        }

        /// <summary>Rectangle (holds the defect), Circle and Polygon, all with one setting of the given method.</summary>
        static CameraScene Scene(ComparisonMethod method)
        {
            // The reference is the clean seed-7 picture, so Picture() with no defect compares as
            // identical.
            var scene = new CameraScene("scene", 1, Img(Picture()));
            // Rectangle 20..150 on both axes holds the Defect square.
            scene.AddShape(Shape<Shp.Rectangle>(method, 20, 20, 150, 150));
            // Circle inside the box 170..300 by 20..150, to the right of the Rectangle.
            scene.AddShape(Shape<Shp.Circle>(method, 170, 20, 300, 150));
            // Triangle along the bottom (y 170..235), clear of the Defect.
            scene.AddShape(Shape<Shp.Polygon>(method, 30, 170, 200, 175, 110, 235));
            return scene;
        }

        static Dictionary<string, ShapeBELNERENResult> Compare(CameraScene scene, IImage capture, bool selectReference = false)
        {
            // The comparison finishes on another thread; its callback completes this source, and
            // the image it hands back is disposed there.
            var done = new TaskCompletionSource<bool>();
            scene.Compare(capture, selectReference, (s, img) => { img?.Dispose(); done.SetResult(true); });
            // Waits up to a minute before reading results, because LastShapesComparisonResults is
            // only meaningful after the callback has run.
            Assert.True(done.Task.Wait(60000));
            // ToDictionary throws on a repeated ShapeName, so each scene here gives its shapes
            // distinct names.
            return scene.LastShapesComparisonResults().ToDictionary(r => r.ShapeName);
        }

        /// <summary>
        /// The result key for a shape type: its type name passed through T(), the key the tests use
        /// to look up results by shape type.
        /// </summary>
        static string Name<T>() => typeof(T).Name.T();
        #endregion

        [Fact]
        public void ImagesFromFileBytesAndBitmap_AndTheirOperations()
        {
            // A fixed temp path; the file is written anew on each run.
            string file = Path.Combine(Path.GetTempPath(), "belneren-core-image.png");
            using (var bmp = Picture()) bmp.Save(file);
            using (var fromFile = new CImage(file, 255))
            using (var bmp = new Bitmap(file))
            using (var fromBitmap = Img(new Bitmap(file)))
            {
                IImage fromBytes = null;
                // Rebuilds the image from raw bytes with the same size, three channels and 255, so
                // all three load paths can be compared byte for byte.
                fromFile.Bytes.CopyFromBytesTo(W, H, 3, 255, ref fromBytes);
                Assert.Equal(new Size(W, H), fromFile.Size);
                // File, bitmap and byte loading must agree exactly, not just roughly.
                Assert.Equal(fromFile.Bytes, fromBitmap.Bytes);
                Assert.Equal(fromFile.Bytes, fromBytes.Bytes);
                // The 1 by 1 crop's average is that one pixel, so its R, G and B must equal GDI+'s
                // values, which checks the channel order.
                var px = bmp.GetPixel(33, 44);
                var avg = fromFile.CloneRectangle(new Rectangle(33, 44, 1, 1)).GetAverage();
                Assert.Equal(new[] { (double)px.R, px.G, px.B }, new[] { avg.R, avg.G, avg.B });

                using (var gray = fromFile.ToGray())
                using (var crop = fromFile.CloneRectangle(new Rectangle(10, 20, 100, 50)))
                using (var half = fromFile.Resize(0.5))
                using (var turned = fromFile.Rotate(90, Color.White, false))
                using (var blurred = fromFile.ApplyEnhancement(new BELNEREN.Core.Models.Enhancement.ImageEnhancementThresholds() { NoiseThreshold = 5 }, false))
                using (var edges = fromFile.ToCannyEdge(60))
                using (var sobel = fromFile.ToSobleEdge(20))
                using (var back = (Bitmap)gray.SystemImage)
                using (var descriptors = fromFile.ComputeDescriptors())
                {
                    Assert.Equal(1, gray.Channels);
                    // The gray value at the same pixel must lie within 1.5 of the colour average's
                    // intensity.
                    Assert.Equal(avg.I, gray.CloneRectangle(new Rectangle(33, 44, 1, 1)).GetAverage().I, 1.5);
                    Assert.Equal(new Size(100, 50), crop.Size);
                    Assert.Equal(new Size(W / 2, H / 2), half.Size);
                    // A 90 degree turn swaps the sides: 320 by 240 becomes 240 by 320.
                    Assert.Equal(new Size(H, W), turned.Size);
                    Assert.NotEqual(fromFile.Bytes, blurred.Bytes);
                    // Edge maps must hold some edges but not cover most of the picture: mean
                    // intensity from 1 up to half the maximum.
                    Assert.InRange(edges.GetAverage().I, 1, gray.PixelMaxValue / 2);
                    Assert.InRange(sobel.GetAverage().I, 1, gray.PixelMaxValue / 2);
                    // Turning the gray image back into a Bitmap keeps the gray level in R.
                    Assert.Equal(back.GetPixel(33, 44).R, avg.I, 1.5);
                    // The dense texture gives well over 100 key points, one descriptor row each.
                    Assert.True(descriptors.MKeyPointsCount > 100);
                    Assert.Equal(descriptors.MKeyPointsCount, descriptors.DescriptionsAsInputArray.Rows);
                }

                // The gray sibling from the same file, bytes and bitmap.
                using (var grayFile = new GImage(file, 255))
                using (var gray = fromFile.ToGray())
                {
                    // Builds gray images from bytes and from a bitmap, as above for colour, to
                    // compare with GImage's file loading.
                    IImage grayBytes = null, grayBitmap = null;
                    grayFile.Bytes.CopyFromBytesTo(W, H, 1, 255, ref grayBytes);
                    new Bitmap(file).CopyFromBitmapTo(1, ref grayBitmap);
                    Assert.Equal(new[] { 1, 1, 1 }, new[] { grayFile.Channels, grayBytes.Channels, grayBitmap.Channels });
                    Assert.Equal(grayFile.Bytes, grayBytes.Bytes);
                    Assert.Equal(gray.GetAverage().I, grayFile.GetAverage().I, 1.0);
                    Assert.Equal(gray.GetAverage().I, grayBitmap.GetAverage().I, 1.0);
                    using (var turned = grayFile.Rotate(90, Color.White, false))
                    using (var color = grayFile.ToColor())
                    {
                        Assert.Equal(new Size(H, W), turned.Size);
                        Assert.Equal(3, color.Channels);
                        // Turning gray into colour keeps the intensity within 0.5.
                        Assert.Equal(grayFile.GetAverage().I, color.GetAverage().I, 0.5);
                    }
                }

                // Brightness follows the pixels: a darker copy is darker.
                using (var darker = fromFile.Clone())
                {
                    // Factors of 0.5 per channel make the copy darker, and ImageBrightness must
                    // follow.
                    darker.AutoContrast(new AvgValue(0.5, 0.5, 0.5));
                    Assert.True(darker.ImageBrightness() < fromFile.ImageBrightness());
                }
            }
        }

        /// <summary>
        /// One theory row per ComparisonMethod value, so each method in the enum runs through the
        /// same pass and defect checks.
        /// </summary>
        public static IEnumerable<object[]> Methods => Enum.GetValues(typeof(ComparisonMethod)).Cast<object>().Select(m => new[] { m });

        [Theory]
        [MemberData(nameof(Methods))]
        public void SameCapturePasses_DefectFailsOnlyItsShape(ComparisonMethod method)
        {
            var scene = Scene(method);
            var same = Compare(scene, Img(Picture()));
            var defect = Compare(scene, Img(Picture(draw: Defect)));

            // Three entries, one per shape of Scene, each with points and no error.
            Assert.Equal(3, same.Count);
            Assert.All(same.Values, r => Assert.True(r.TotalPoints > 0 && !r.Error));
            // Only the Rectangle contains the Defect, so only it fails; the others must pass in
            // the same capture.
            Assert.True(defect[Name<Shp.Rectangle>()].Error);
            Assert.False(defect[Name<Shp.Circle>()].Error);
            Assert.False(defect[Name<Shp.Polygon>()].Error);
        }

        [Theory]
        [InlineData(OperationUnion.AND, false)]
        [InlineData(OperationUnion.OR, true)]
        [InlineData(OperationUnion.XOR, true)]
        public void RoleVerdictThroughItsOperations(OperationUnion union, bool expected)
        {
            // With the defect capture, the Rectangle's result fails and the Circle's passes, so
            // the rows give AND false (false and true), OR true and XOR true (false xor true).
            var scene = Scene(ComparisonMethod.GrayPoints);
            var results = Compare(scene, Img(Picture(draw: Defect)));
            var rectangle = new ShapeOperation() { ShapeID = results[Name<Shp.Rectangle>()].ShapeID };
            var circle = new ShapeOperation() { ShapeID = results[Name<Shp.Circle>()].ShapeID };
            var role = new BELNERENRole();
            // The role holds a single Expression converter whose logical operation joins the two
            // shape operations.
            role.ShapeResultConverters.Add(new ShapeResultConverter() { RedirectShapeResult = RedirectShapeResult.Expression, Expression = new LogicalOperation() { Operation = union, LeftOperation = rectangle, RightOperation = circle } });

            // The role travels as JSON in the project file; its expression comes back through OperationConverter.
            var loaded = role.ToJson().FromJson<BELNERENRole>();
            // The expression is evaluated after the JSON round trip, so a lost or wrongly typed
            // operand would change the verdict.
            Assert.Equal(expected, loaded.ShapeResultConverters[0].Expression.Execute(results.Values.ToList()));
            // A ShapeOperation yields false for a failed shape and true for a passing one, which
            // makes the three expected values above.
            Assert.False(rectangle.Execute(results.Values.ToList()));
            Assert.True(circle.Execute(results.Values.ToList()));
        }

        /// <summary>SVM/ANN models trained by BELNEREN.DeepLearning on good and defective regions, then used by EdgeDLComparer and PerceptualDLComparer.
        /// (Its ANN, 1024 inputs and 2048 hidden nodes, does not learn the edge pictures from a dozen samples, so the edge case runs with the SVM.)</summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void DeepLearningComparersJudgeWithTrainedModels(bool perceptual, bool isAnn)
        {
            // Static config: training data goes to a temp folder and stays set for the rest of the
            // run.
            BELNEREN.DeepLearning.Config.TrainingDataDirectory = Path.Combine(Path.GetTempPath(), "belneren-core-dl");
            var shape = Shape<Shp.Rectangle>(ComparisonMethod.EdgePoints, 20, 20, 150, 150);
            var bound = shape.Rectangle;
            var filter = new MainFilter(ComparisonMethod.EdgePoints);
            // Perceptual mode feeds the comparer pHash floats of the region; otherwise the region
            // is edge-filtered and flattened with ToANNData, with the flag depending on the model
            // type.
            float[] Data(IImage region) => perceptual ? ImageHashingHelper.CalculateFlotedPHash((Bitmap)region.SystemImage) : filter.Applay(region, 100, 0).ToANNData(!isAnn);
            // Crops the shape's bounds from a seeded picture, so good and bad samples differ only
            // by what draw adds.
            IImage Region(int seed, Action<Graphics> draw) => Img(Picture(seed, draw)).CloneRectangle(bound);

            var set = new List<TrainingData>();
            // Six good and six bad samples: i = 0 puts a gray 2 by 2 speck at (40, 40), labelled
            // 1, and a black 50 by 50 square at (40, 60), labelled 0. Each step moves them 12
            // pixels, up to x = 100.
            for (int i = 0; i < 6; i++)
            {
                int x = 40 + i * 12;
                set.Add(new TrainingData() { Image = Data(Region(7, g => g.FillRectangle(Brushes.Gray, x, x, 2, 2))), Result = 1 });
                set.Add(new TrainingData() { Image = Data(Region(7, g => g.FillRectangle(Brushes.Black, x, 60, 50, 50))), Result = 0 });
            }
            // The trained model goes on the shape's one setting, where the comparer below finds
            // it.
            shape.ComparisonSettings.Settings[0].TrainingModel = isAnn ? new ANNTrainer().Train(set, new TrainingParameters()) : new SVMTrainer().Train(set, new TrainingParameters());

            // A new comparer compares the clean region with the given capture, and the result,
            // with TotalPointsInShape preset to total, goes through ShapeBELNERENResult to get the
            // verdict.
            bool Error(IImage captured, int total = 0)
            {
                IComparer comparer = perceptual ? (IComparer)new PerceptualDLComparer(isAnn) : new EdgeDLComparer(isAnn);
                var results = new BELNERENResults() { TotalPointsInShape = total };
                results.Results.Add(comparer.Compare(Region(7, null), captured, shape, null, results, bound, shape.ComparisonSettings.Settings[0]).Result);
                return new ShapeBELNERENResult(shape, results).Error;
            }
            Assert.False(Error(Region(7, null)));
            Assert.True(Error(Region(7, Defect)));
            // A larger total fixed before (results shared with a larger shape) is not a range for this shape's points.
            Assert.Null(Record.Exception(() => Error(Region(7, null), 4 * bound.Width * bound.Height)));
        }

        [Fact]
        public void BarcodeComparerChecksTheReadValue()
        {
            var shape = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 20, 20, 150, 150);
            var setting = shape.ComparisonSettings.Settings[0];
            // The filter value is lower case while the code reads upper case, and the first check
            // expects a pass, so the prefix match is expected to ignore case.
            setting.ShapeBarcodeSettings = new ShapeBARSettings() { FilterMethod = BarcodeFilterMethod.StartWith, Values = { "belneren" } };
            bool Error(string text, int total = 0)
            {
                // Reference and capture are the same crop, so only the read value decides the
                // verdict.
                using (var captured = Img(Picture(draw: QrCode(text))).CloneRectangle(shape.Rectangle))
                using (var comparer = new BarcodeComparer())
                {
                    var results = new BELNERENResults() { TotalPointsInShape = total };
                    results.Results.Add(comparer.Compare(captured, captured, shape, null, results, shape.Rectangle, setting).Result);
                    return new ShapeBELNERENResult(shape, results).Error;
                }
            }
            Assert.False(Error("BELNEREN-42"));
            // A code that does not start with the filter value must fail.
            Assert.True(Error("OTHER-42"));
            // A larger total fixed before (results shared with a larger shape): the match still passes.
            Assert.False(Error("BELNEREN-42", 4 * shape.Width * shape.Height));
        }

        /// <summary>
        /// Draws a 90 by 90 QR code at (40, 40), so it spans 40..130, inside the Rectangle shape
        /// (20..150) and clear of the Circle.
        /// </summary>
        static Action<Graphics> QrCode(string text) => g =>
        {
            var writer = new ZXing.BarcodeWriter() { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions() { Width = 90, Height = 90, Margin = 1 } };
            using (var code = writer.Write(text)) g.DrawImage(code, 40, 40);
        };

        [Fact]
        public void AntiCorrelatedCaptureDiffersEverywhere()
        {
            // Builds a one-shape scene per call and returns that shape's rate for its selected
            // setting.
            int Rate(ComparisonMethod method, Bitmap reference, Bitmap captured)
            {
                var scene = new CameraScene("scene", 1, Img(reference));
                scene.AddShape(Shape<Shp.Rectangle>(method, 20, 20, 150, 150));
                return Compare(scene, Img(captured)).Values.Single().RateForSelectedSetting();
            }
            var negative = Picture();
            // Inverts every pixel: the ground (90, 110, 130) becomes (165, 145, 125), and each dot
            // likewise.
            for (int x = 0; x < W; x++)
                for (int y = 0; y < H; y++) { var c = negative.GetPixel(x, y); negative.SetPixel(x, y, Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B)); }
            // The histograms of a plain capture in another colour, and a picture and its negative, are anti-correlated: no point matches.
            Assert.Equal(100, Rate(ComparisonMethod.HistogramPoints, Picture(draw: g => g.Clear(Color.White)), Picture(draw: g => g.Clear(Color.Black))));
            Assert.Equal(100, Rate(ComparisonMethod.FeaturePoints, Picture(), negative));
        }

        [Fact]
        public void LinkShapeFollowsAShiftedCapture()
        {
            // The link shape (40..100) may move up to 20 pixels; the linked Circle follows what it
            // finds.
            var scene = new CameraScene("scene", 1, Img(Picture()));
            var link = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 40, 40, 100, 100);
            link.IsLinkShape = true;
            link.MovementDistance = 20;
            var linked = Shape<Shp.Circle>(ComparisonMethod.GrayPoints, 170, 20, 300, 150);
            linked.LinkedShapeID = link.ID;
            scene.AddShape(link);
            scene.AddShape(linked);
            // Moves the texture 6 right and 4 up, well within MovementDistance 20.
            Func<IImage> shifted = () => Img(Picture(move: g => g.TranslateTransform(6, -4)));

            var results = Compare(scene, shifted());
            // The link shape gives the scene's one transformation; its offset must equal the shift
            // exactly.
            var offset = scene.LastShapesTransformations().Single().Transformation.Offset;
            Assert.Equal(new CPoint(6, -4), offset);
            Assert.All(results.Values, r => Assert.False(r.Error));

            // Unlinked, the Circle is compared at its first place and the shifted texture makes it
            // fail.
            linked.LinkedShapeID = null;
            Assert.True(Compare(scene, shifted())[Name<Shp.Circle>()].Error);
        }

        [Fact]
        public void AutoContrastBringsADarkerCaptureBack()
        {
            var scene = Scene(ComparisonMethod.ColorPoints);
            var region = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 200, 170, 300, 230);
            scene.AddAutoContrastShape(region);
            // Scales the channels by 0.7, 0.75 and 0.8, so every shape of a ColorPoints scene
            // fails without correction.
            Func<IImage> darker = () => { var img = Img(Picture()); img.AutoContrast(new AvgValue(0.7, 0.75, 0.8)); return img; };

            Assert.All(Compare(scene, darker()).Values, r => Assert.True(r.Error));
            // Each shape takes its correction from the region at 200..300 by 170..230, measured in
            // reference and capture.
            scene.Shapes.ForEach(s => { s.ImageEnhancementThresholds.AutoContrast = true; s.ImageEnhancementThresholds.AutoContrastShapeId = region.ID; });
            Assert.All(Compare(scene, darker()).Values, r => Assert.False(r.Error));
            // Without a measured region each shape is matched to the reference directly.
            scene.Shapes.ForEach(s => s.ImageEnhancementThresholds.AutoContrastShapeId = "");
            Assert.All(Compare(scene, darker()).Values, r => Assert.False(r.Error));
        }

        [Theory]
        [InlineData(1.5)]
        [InlineData(-1.5)]
        public void RotationLineCorrectsARotatedCapture(double angle)
        {
            // Two small link shapes on one row (y 100..130), one near each side, define the
            // rotation line; the Circle between them is measured.
            var scene = new CameraScene("scene", 1, Img(Picture()));
            var start = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 40, 100, 70, 130);
            var end = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 250, 100, 280, 130);
            start.IsLinkShape = end.IsLinkShape = true;
            start.Name = "start";
            end.Name = "end";
            var middle = Shape<Shp.Circle>(ComparisonMethod.GrayPoints, 110, 70, 210, 170);
            new[] { start, end }.ToList().ForEach(scene.AddShape);
            scene.AddShape(middle);
            // Turns the texture about (55, 115), the centre of the start shape (the middle of
            // 40..70 and 100..130), so start stays put and the end shape moves.
            Func<IImage> rotated = () => Img(Picture(move: g => { g.TranslateTransform(55, 115); g.RotateTransform((float)angle); g.TranslateTransform(-55, -115); }));

            int uncorrected = Compare(scene, rotated())[Name<Shp.Circle>()].RateForSelectedSetting();
            scene.RotationLine = new RotationLine() { Enabled = true, StartShapeId = start.ID, EndShapeId = end.ID };
            int corrected = Compare(scene, rotated())[Name<Shp.Circle>()].RateForSelectedSetting();

            // The measured angle must lie within 0.5 of 1.5 in size; its sign is not checked.
            Assert.Equal(Math.Abs(angle), Math.Abs(scene.LastRotationValue.Angle), 0.5);
            // A correct line must cut the Circle's rate to below half of the uncorrected one.
            Assert.True(corrected < uncorrected / 2);
        }

        [Fact]
        public void ScanBarcodesReadsTheCodeInAShape()
        {
            var scene = Scene(ComparisonMethod.GrayPoints);
            var done = new TaskCompletionSource<bool>();
            // Scanning uses the same callback pattern as Compare, and results are read only after
            // it has run.
            scene.ScanBarcodes(Img(Picture(draw: QrCode("BELNEREN-42"))), (s, img) => { img?.Dispose(); done.SetResult(true); });
            Assert.True(done.Task.Wait(60000));
            var read = scene.LastShapesScanBarcodeResults().ToDictionary(r => r.ShapeName);
            Assert.Equal("BELNEREN-42", read[Name<Shp.Rectangle>()].FirstBarcode);
            // The code is inside the Rectangle only, so the Circle reads nothing.
            Assert.Equal(0, read[Name<Shp.Circle>()].ResultsCount);
        }

        [Theory]
        [InlineData(ReferanceSelectionMethod.ByBrightness)]
        [InlineData(ReferanceSelectionMethod.ByFeatures)]
        public void ReferenceSelectionPicksTheClosestAlternate(ReferanceSelectionMethod method)
        {
            // Static setting shared by the whole collection; it stays at the last row's value
            // after the test.
            GeneralSettingsHelper.GeneralSettings.ReferanceSelectionMethod = method;
            bool byBrightness = method == ReferanceSelectionMethod.ByBrightness;
            // Seed picks the texture, and level scales all three channels to set the brightness.
            Func<int, double, IImage> picture = (seed, level) => { var img = Img(Picture(seed)); img.AutoContrast(new AvgValue(level, level, level)); return img; };
            var scene = new CameraScene("scene", 1, picture(7, 1));
            // Brightness rows use one texture at 0.5, 0.8 and 1.3; feature rows use seeds 8, 9 and
            // 10 at full level.
            scene.AddAlternativeImage(byBrightness ? picture(7, 0.5) : picture(8, 1));
            scene.AddAlternativeImage(byBrightness ? picture(7, 0.8) : picture(9, 1));
            scene.AddAlternativeImage(byBrightness ? picture(7, 1.3) : picture(10, 1));

            // The scene is saved with its references (brightness and descriptors included) and read back.
            var loaded = scene.ToJson().FromJson<CameraScene>();
            // For brightness, 0.75 lies nearest the 0.8 alternate (0.05 away, against 0.25 from
            // 0.5 and from the reference at 1); for features, the capture shares seed 9 with the
            // second alternate.
            using (var capture = byBrightness ? picture(7, 0.75) : picture(9, 0.9))
            {
                Assert.Equal(1, ReferanceSelectionHelper.FindMostMatchingReferanceImage(capture, loaded.AllImagesData).Result);
            }
        }

        [Fact]
        public void ShapeEditingCallsOfTheUi()
        {
            var r = new Shp.Rectangle();
            Assert.True(r.AddPointFromGUI(new CPoint(10, 10)));
            Assert.True(r.AddPointFromGUI(new CPoint(40, 30)));
            // A rectangle takes two points; a third is refused.
            Assert.False(r.AddPointFromGUI(new CPoint(50, 40)));
            Assert.Equal(new Rectangle(10, 10, 40, 30), r.Rectangle);

            Assert.True(r.MoveShape(MoveDirection.Right | MoveDirection.Down, 5, 0, 0, 100, 100));
            Assert.Equal(new Rectangle(15, 15, 40, 30), r.Rectangle);
            // Moving left by 20 from x = 15 would give -5, below the 0 bound, so the move is
            // refused.
            Assert.False(r.MoveShape(MoveDirection.Left, 20, 0, 0, 100, 100));
            Assert.True(r.MoveSelectedPoint(MoveDirection.Right, r.Points[1], 10, 0, 0, 100, 100));
            Assert.Equal(50, r.Width);
            // Moving the second point right by 50 would pass the bound of 100, and the point ends
            // at 100.
            Assert.True(r.MoveSelectedPoint(MoveDirection.Right, r.Points[1], 50, 0, 0, 100, 100));
            Assert.Equal(100, r.Points[1].X);

            int width = r.Width, height = r.Height;
            // The bool chooses the direction: false narrows the width, true raises the height.
            Assert.True(r.ChangeWidth(false, 8, 0, 0, 100, 100));
            Assert.True(r.ChangeHeight(true, 8, 0, 0, 100, 100));
            Assert.True(r.Width < width && r.Height > height);

            var c = new Shp.Circle();
            c.AddPointFromGUI(new CPoint(80, 30));
            c.AddPointFromGUI(new CPoint(120, 60));
            var p = new Shp.Polygon();
            new[] { new CPoint(0, 70), new CPoint(30, 100), new CPoint(0, 100) }.ToList().ForEach(x => p.AddPointFromGUI(x));
            // (81, 31) is a corner of the Circle's bounding box (80..120 by 30..60) but lies
            // outside the ellipse.
            Assert.True(c.Contains(c.Center) && !c.Contains(new CPoint(81, 31)));
            // The triangle's slanted edge runs on y = x + 70; (5, 95) lies below it and inside,
            // and (25, 75) lies above it and outside, since 75 < 95.
            Assert.True(p.Contains(new CPoint(5, 95)) && !p.Contains(new CPoint(25, 75)));
            Assert.True(r.Intersect(c) && !p.Intersect(c) && !r.Intersect(p));
            // Only shapes that overlap another are returned, in list order, and the separate
            // polygon is left out.
            Assert.Equal(new IShape[] { r, c }, ShapeHelper.FindIntersection(new List<IShape>() { p, r, c }));

            c.IsLinkShape = true;
            p.LinkedShapeID = c.ID;
            // The polygon's LinkedShapeID selects the link shape c from the list.
            Assert.Same(c, ShapeHelper.FindLinkShape(p, new List<IShape>() { r, c }));

            // Cells: points fall into a Rows x Columns grid over the bounds; a cell's ratio is its share of hit pixels.
            r.Rows = r.Columns = 2;
            var tl = r.TopLeftPoint.Clone();
            // Every point of the top-left quarter, so cell (0, 0) is fully hit.
            var quarter = Enumerable.Range(0, r.Width / 2).SelectMany(x => Enumerable.Range(0, r.Height / 2).Select(y => new CPoint(tl.X + x, tl.Y + y))).ToList();
            // One extra point at the top-right corner puts a single hit in cell (0, 1); the empty
            // bottom cells are not listed.
            var ratios = r.CalculateActiveCellsRatios(quarter.Concat(new[] { new CPoint(tl.X + r.Width - 1, tl.Y) }).ToList());
            Assert.Equal(2, ratios.Count);
            Assert.True(ratios[new Cell(0, 0)] > ratios[new Cell(0, 1)]);
            // A deleted cell drops out of the ratios, leaving only (0, 1).
            r.DeletedCells.Add(new Cell(0, 0));
            Assert.Equal(new[] { new Cell(0, 1) }, r.CalculateActiveCellsRatios(quarter.Concat(new[] { new CPoint(tl.X + r.Width - 1, tl.Y) }).ToList()).Keys);
        }

        [Fact]
        public void IntersectFindsOverlapsWithNoCornerInside()
        {
            Shp.Rectangle Rect(params int[] xy) => Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, xy);
            Shp.Polygon Poly(params int[] xy) => Shape<Shp.Polygon>(ComparisonMethod.GrayPoints, xy);
            // Two bars crossing like a plus; a rectangle and a triangle inside larger shapes (only the larger one holding the smaller is no intersection).
            Assert.True(Rect(0, 40, 100, 60).Intersect(Rect(40, 0, 60, 100)));
            // Intersect is not symmetric here: a shape inside a larger one intersects it, but the
            // larger one holding it does not.
            Assert.True(Rect(40, 40, 60, 60).Intersect(Rect(0, 0, 100, 100)) && !Rect(0, 0, 100, 100).Intersect(Rect(40, 40, 60, 60)));
            // A U: the outer square 0..100 with a notch 30..70 wide, open from y = 30 to the
            // bottom.
            var u = Poly(0, 0, 100, 0, 100, 100, 70, 100, 70, 30, 30, 30, 30, 100, 0, 100);
            // The small triangle (y 5..20) lies in the solid band above the notch.
            Assert.True(Poly(40, 5, 60, 5, 50, 20).Intersect(u));
            // A bar resting on both legs of the U crosses its notch: all corners inside, yet not contained.
            Assert.True(!u.Contains(Rect(10, 50, 90, 60)) && u.Intersect(Rect(10, 50, 90, 60)));
            Assert.True(u.Intersect(Poly(10, 50, 90, 50, 90, 60, 10, 60)));
            Assert.True(Shape<Shp.Circle>(ComparisonMethod.GrayPoints, 40, 40, 60, 60).Intersect(Rect(0, 0, 100, 100)));
        }

        [Fact]
        public void CellsWithADefectFailUntilDeleted()
        {
            var scene = Scene(ComparisonMethod.GrayPoints);
            var rectangle = scene.Rectangles[0];
            // Cell mode with a 4 by 4 grid over the Rectangle's bounds.
            rectangle.ComparisonSettings.Settings[0].ApplyComparisonToCells = true;
            rectangle.Rows = rectangle.Columns = 4;

            var result = Compare(scene, Img(Picture(draw: Defect)))[rectangle.Name];
            // The cell holding the Defect's centre must be among the failed cells.
            var defectCell = rectangle.PointCell(new CPoint(75, 75));
            Assert.True(result.Error);
            Assert.Contains(defectCell, result.ErrorCells);

            // With every failed cell deleted, the same capture must pass.
            rectangle.DeletedCells.AddRange(result.ErrorCells);
            Assert.False(Compare(scene, Img(Picture(draw: Defect)))[rectangle.Name].Error);
        }

        [Fact]
        public void ExcludedChildShapeHidesItsAreaFromTheParent()
        {
            var scene = Scene(ComparisonMethod.GrayPoints);
            // The child (45..105) covers the Defect (50..100) entirely and is excluded from
            // comparison.
            var child = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 45, 45, 105, 105);
            child.Name = "child";
            child.ParentID = scene.Rectangles[0].ID;
            child.ComparisonSettings.Settings[0].ComparisonType = ComparisonType.ExcludeFromComparison;
            scene.AddShape(child);

            var results = Compare(scene, Img(Picture(draw: Defect)));
            Assert.False(results[Name<Shp.Rectangle>()].Error);
            // An excluded shape is compared on no points.
            Assert.Equal(0, results["child"].TotalPoints);
        }

        [Fact]
        public void CaptureOfAnotherSizeIsNotCompared()
        {
            var scene = Scene(ComparisonMethod.GrayPoints);
            // A half-size capture does not match the reference, so no shape is compared on any
            // point.
            using (var bmp = new Bitmap(Picture(), W / 2, H / 2))
            {
                var results = Compare(scene, Img(new Bitmap(bmp)));
                Assert.All(results.Values, r => Assert.Equal(0, r.TotalPoints));
            }
        }

        [Fact]
        public void ClonedSceneKeepsItsReferenceImage()
        {
            // The clone must still give back the full-size reference image.
            var clone = new CameraScene("scene", 1, Img(Picture())).Clone();
            using (var image = clone.Image)
            {
                Assert.Equal(new Size(W, H), image.Size);
                Assert.Equal(new Size(W, H), clone.ImageSize);
            }
        }

        [Fact]
        public void SceneWithoutReferenceImageComparesToNoResults()
        {
            var scene = new CameraScene();
            scene.AddShape(Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 20, 20, 150, 150));
            // Without a reference the comparison still calls back, with no results, and the scene
            // is not left running.
            Assert.Empty(Compare(scene, Img(Picture())));
            Assert.False(scene.IsTaskRuning);
        }

        [Fact]
        public void AutoContrastListWithoutTransformationsOrCapture()
        {
            var regions = new List<IShape>() { Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 200, 170, 300, 230) };
            using (var reference = Img(Picture()))
            {
                // One region gives one entry with a capture and none without.
                Assert.Single(reference.CalculateShapeAutoContrast(Img(Picture()), regions, null).Result);
                Assert.Empty(reference.CalculateShapeAutoContrast(null, regions, null).Result);
            }
        }

        [Fact]
        public void DisposingAClonedBarcodeResultKeepsTheOriginal()
        {
            var original = new ShapeBARResult(Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 20, 20, 150, 150), new BARResults() { Results = { new BARResult() { Barcode = "BELNEREN-42" } } });
            // Disposing the clone must leave the original's results in place.
            original.Clone().Dispose();
            Assert.Equal(1, original.ResultsCount);
            Assert.Equal("BELNEREN-42", original.FirstBarcode);
        }

        [Fact]
        public void DrawnCircleFollowsItsWidthAndHeight()
        {
            // Box 50..150 by 80..120: 100 wide and 40 high, with its centre at (100, 100).
            var circle = Shape<Shp.Circle>(ComparisonMethod.GrayPoints, 50, 80, 150, 120);
            using (var image = new CImage(200, 200, 255))
            {
                image.SetZero();
                image.Draw(image.Size, circle, null, null, false, false, false, false);
                double Lit(int x, int y) => image.CloneRectangle(new Rectangle(x, y, 1, 1)).GetAverage().I;
                Assert.True(Lit(circle.Rectangle.Right, circle.Center.Y) > 0 && Lit(circle.Center.X, circle.Rectangle.Bottom) > 0);
                // Centre.Y plus half the width gives y = 150, well past the 40-high ellipse's
                // bottom at 120, so it stays dark: the drawing follows the height, not the width.
                Assert.Equal(0, Lit(circle.Center.X, circle.Center.Y + circle.Width / 2));
            }
        }

        [Fact]
        public void DrawingOnAPreviewLeavesTheTransformationAsItWas()
        {
            var link = Shape<Shp.Rectangle>(ComparisonMethod.GrayPoints, 40, 40, 100, 100);
            link.IsLinkShape = true;
            var moved = new ShapeTransformation(link, new Transformation() { Offset = new CPoint(10, 10) });
            using (var preview = new CImage(W / 2, H / 2, 255))
            {
                preview.SetZero();
                // The shape is drawn onto a half-size preview with the full reference size passed
                // in, which scales the drawing.
                preview.Draw(new Size(W, H), link, moved, null, true, false, false, false);
                // Drawing must not change the offset stored in the transformation passed in.
                Assert.Equal(new CPoint(10, 10), moved.Transformation.Offset);
            }
        }
    }
}
