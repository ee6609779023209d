// Stand-in for the ZBar barcode library's .NET wrapper (ZBar.ImageScanner / ZBar.Symbol), which no
// registry serves. Only what BELNEREN calls is here: ImageScanner.Scan(Image) returning the symbols
// found, each with Data, Type, Count and Quality. The decoding is handed on to ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace ZBar
{
    /// <summary>
    /// Scans an image for all barcodes it holds (1D and 2D).
    /// </summary>
    public class ImageScanner : IDisposable
    {
        private readonly BarcodeReader reader = new BarcodeReader()
        {
            AutoRotate = false,
            Options = new DecodingOptions() { TryHarder = true }
        };

        /// <summary>
        /// Returns every barcode found in the image; an empty list when there is none or no image.
        /// </summary>
        public List<Symbol> Scan(Image image)
        {
            List<Symbol> symbols = new List<Symbol>();
            if (image == null)
            {
                return symbols;
            }

            Bitmap bitmap = image as Bitmap ?? new Bitmap(image);
            try
            {
                Result[] results = reader.DecodeMultiple(bitmap);
                if (results != null)
                {
                    foreach (Result r in results)
                    {
                        // ZXing reports neither a count nor a quality: each decoded symbol counts once,
                        // with quality 1 (ZBar gives a positive quality for any symbol it decodes).
                        symbols.Add(new Symbol() { Data = r.Text, Type = r.BarcodeFormat, Count = 1, Quality = 1 });
                    }
                }
            }
            finally
            {
                if (!ReferenceEquals(bitmap, image))
                {
                    bitmap.Dispose();
                }
            }

            return symbols;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One decoded barcode.
    /// </summary>
    public class Symbol
    {
        public string Data { get; set; }
        public BarcodeFormat Type { get; set; }
        public int Count { get; set; }
        public int Quality { get; set; }
    }
}
