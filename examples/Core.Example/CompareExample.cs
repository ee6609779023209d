using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Image;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Example
{
    /// <summary>
    /// Compares a captured picture with a reference through a scene holding one rectangle shape:
    ///   mono Core.Example.exe reference.png captured.png [result.png]
    ///   mono Core.Example.exe --make-pictures reference.png captured.png   (writes a pair to try: a QR code, and a defect in the capture)
    /// Prints the shape's verdict, rate and the barcodes read in it, and writes the capture with the drawn result.
    /// </summary>
    static class CompareExample
    {
        public static int Run(string referencePath, string capturedPath, string resultPath)
        {
            foreach (var path in new[] { referencePath, capturedPath })
            {
                if (!File.Exists(path))
                {
                    Console.WriteLine($"No such image file: {path}");
                    return 1;
                }
            }

            using (IImage reference = new CImage(referencePath, 255))
            using (IImage captured = new CImage(capturedPath, 255))
            {
                var scene = new CameraScene("Example", 1, reference);
                // The rectangle covers the middle half of the reference.
                var shape = new BELNEREN.Core.Models.Shape.Rectangle() { Name = "Middle", Number = 1 };
                shape.AddPointFromGUI(new CPoint(reference.Width / 4, reference.Height / 4));
                shape.AddPointFromGUI(new CPoint(reference.Width * 3 / 4, reference.Height * 3 / 4));
                shape.ComparisonSettings.Settings.Add(new BELNERENSetting() { ComparisonMethod = ComparisonMethod.GrayPoints });
                scene.AddShape(shape);

                Wait(done => scene.Compare(captured.Clone(), false, (s, img) => { img?.Dispose(); done(); }));
                Wait(done => scene.ScanBarcodes(captured.Clone(), (s, img) => { img?.Dispose(); done(); }));

                var results = scene.LastShapesComparisonResults();
                var barcodes = scene.LastShapesScanBarcodeResults();
                foreach (var result in results)
                {
                    var read = barcodes.FirstOrDefault(b => b.ShapeID == result.ShapeID);
                    Console.WriteLine($"Shape {result.ShapeNumber}-{result.ShapeName}: {(result.Error ? "FAIL" : "PASS")}, rate {result.RateForSelectedSetting()}% of {result.TotalPoints} points"
                        + $", barcodes read: {read?.ResultsCount ?? 0} (first: {(read == null || read.ResultsCount == 0 ? "none" : read.FirstBarcode)})");
                }

                using (IImage drawn = captured.Clone())
                {
                    drawn.Draw(reference.Size, scene.Shapes, scene.LastShapesTransformations(), results, true, true, true, shape.ID);
                    using (var bitmap = drawn.SystemImage)
                    {
                        bitmap.Save(resultPath, ImageFormat.Png);
                    }
                }
                Console.WriteLine($"Result image: {resultPath}");
                return 0;
            }
        }

        /// <summary>
        /// A textured reference with a QR code in the middle, and the same picture with a black square beside the code.
        /// </summary>
        public static int MakePictures(string referencePath, string capturedPath)
        {
            var writer = new ZXing.BarcodeWriter() { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions() { Width = 100, Height = 100, Margin = 1 } };
            for (int i = 0; i < 2; i++)
            {
                var random = new Random(7);
                using (var bitmap = new Bitmap(400, 300))
                using (var g = Graphics.FromImage(bitmap))
                using (var code = writer.Write("BELNEREN-EXAMPLE"))
                {
                    g.Clear(Color.FromArgb(90, 110, 130));
                    for (int n = 0; n < 3000; n++)
                    {
                        using (var brush = new SolidBrush(Color.FromArgb(random.Next(256), random.Next(256), random.Next(256))))
                            g.FillEllipse(brush, random.Next(400), random.Next(300), 3 + random.Next(8), 3 + random.Next(8));
                    }
                    g.DrawImage(code, 150, 100);
                    if (i == 1)
                    {
                        g.FillRectangle(Brushes.Black, 260, 170, 30, 30);
                    }
                    bitmap.Save(i == 0 ? referencePath : capturedPath, ImageFormat.Png);
                }
            }
            Console.WriteLine($"Wrote {referencePath} and {capturedPath}");
            return 0;
        }

        /// <summary>
        /// The scene's Compare and ScanBarcodes report through a callback; this waits for it.
        /// </summary>
        static void Wait(Action<Action> start)
        {
            var done = new TaskCompletionSource<bool>();
            start(() => done.SetResult(true));
            done.Task.Wait();
        }
    }
}
