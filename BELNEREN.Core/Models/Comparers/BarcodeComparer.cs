/*
 * Reads barcodes from a captured image and turns the match against a shape's barcode settings into
 * a kept or emptied set of comparison points. Compare collects the points inside the shape and
 * records their count in the shared results total if none was set. If settings are missing, it
 * draws a prompt and returns early; otherwise it scans on a worker thread. FindBarcodes rotates
 * the image in 15-degree steps, scans each rotation with ZBar and gathers distinct symbols. The
 * first barcode read is drawn on a preview copy, and the match outcome decides whether all points
 * or none are kept.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ZBar;

namespace BELNEREN.Core.Models.Comparers
{
    public class BarcodeComparer : IComparer, IDisposable
    {
        public Action<IImage?, IImage?>? Preview { get; set; }

        public async Task<BELNERENResult?> Compare(IImage? source, IImage? captured, IShape? shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting? belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID) { ComparisonPoints = await captured.ShowOnlyShapePoints(shape, childrenShapes) };
            if (results.TotalPointsInShape == 0)
            {
                results.TotalPointsInShape = result.ComparisonPoints.Count;
            }
            // The label sits at most 5 pixels in from the left, at half the shape height.
            var textX =Math.Min(shape.Width,5);
            var textY =shape.Height/2;
            // With no barcode settings the points come back untrimmed and the preview shows a
            // prompt instead of a scan result.
            if (belnerenSetting.ShapeBarcodeSettings == null)
            {
                var hintImage = captured.Clone();
                hintImage.Draw("Set barcode settings", textX, textY, Color.Red);

                Preview?.Invoke(source.Clone(), hintImage);
                return result;
            }
            var finded = false;
            // Shown in the preview when nothing is read.
            var barcode = "----";
            await Task.Run(() =>
            {
                var barcodes = FindBarcodes(captured);
                // An empty scan leaves finded false, so the points are trimmed below as a
                // mismatch.
                if (barcodes == null || !barcodes.Any()) { return; }
                // Only the first barcode is displayed, but every barcode found is tested against
                // the values.
                barcode = barcodes.First();
                switch (belnerenSetting.ShapeBarcodeSettings.FilterMethod)
                {
                    case BarcodeFilterMethod.AnyBarcode:
                        {
                            finded = true;
                        }
                        break;
                    // Any decoded barcode that matches any configured value counts; without case
                    // sensitivity both sides are lowered first, and an empty Values list never
                    // matches.
                    case BarcodeFilterMethod.Equal:
                        {
                            finded = barcodes.Any(x => belnerenSetting.ShapeBarcodeSettings.Values.Any(y => belnerenSetting.ShapeBarcodeSettings.CaseSensitive ? x == y : x.ToLower() == y.ToLower()));
                        }
                        break;
                    case BarcodeFilterMethod.StartWith:
                        {
                            finded = barcodes.Any(x => belnerenSetting.ShapeBarcodeSettings.Values.Any(y => belnerenSetting.ShapeBarcodeSettings.CaseSensitive ? x.StartsWith(y) : x.ToLower().StartsWith(y.ToLower())));
                        }
                        break;
                    case BarcodeFilterMethod.EndWith:
                        {
                            finded = barcodes.Any(x => belnerenSetting.ShapeBarcodeSettings.Values.Any(y => belnerenSetting.ShapeBarcodeSettings.CaseSensitive ? x.EndsWith(y) : x.ToLower().EndsWith(y.ToLower())));
                        }
                        break;
                    case BarcodeFilterMethod.Contain:
                        {
                            finded = barcodes.Any(x => belnerenSetting.ShapeBarcodeSettings.Values.Any(y => belnerenSetting.ShapeBarcodeSettings.CaseSensitive ? x.Contains(y) : x.ToLower().Contains(y.ToLower())));
                        }
                        break;
                    default:
                        break;
                }
            });
            var toShow = captured.Clone();
            toShow.Draw(barcode, textX, textY, Color.Red);
            Preview?.Invoke(source.Clone(), toShow);
            // A match keeps the full count and a miss gives zero. For 80 points, CompareMatching
            // keeps all 80 on a match and none on a miss; CompareNotMatching does the reverse.
            var min = finded ? result.ComparisonPoints.Count : 0;
            if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
            {
                // Counted on this list, not the shared total, which a larger shape may have set.
                result.ComparisonPoints.RemoveRange(min, Math.Max(0, result.ComparisonPoints.Count - min));
            }
            else if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
            {
                result.ComparisonPoints.RemoveRange(Math.Max(0, result.ComparisonPoints.Count - min), min);
            }
            return result;
        }
        private static List<string>? FindBarcodes(IImage? captured)
        {
            var results = new List<Symbol>();
            // Twelve rotations, from 0 to 165 degrees.
            for (int angle = 0; angle <= 165; angle += 15)
            {
                using (var rotated = captured.Rotate(angle, Color.White, false))
                {
                    using (var image = rotated.SystemImage)
                    {
                        using (ImageScanner scanner = new ImageScanner())
                        {
                            var symbols = scanner.Scan(image);
                            foreach (var symbol in symbols)
                            {
                                // The same data read at different angles is kept once.
                                if (!results.Any(x => x.Data == symbol.Data))
                                {
                                    results.Add(symbol);
                                }
                            }
                        }
                    }
                }
                // Scanning stops after the first rotation that leaves any collected symbol with
                // positive quality.
                if (results.Any(x => x.Quality > 0))
                {
                    break;
                }
            }
            // The list is empty, never null, when nothing is read.
            return results.Select(x => x.Data).ToList();
        }
        public void Dispose() { }


    }
}
