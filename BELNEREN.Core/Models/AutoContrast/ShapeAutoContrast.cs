/*
 * Stores a shape with the average colour of its source and captured images and derives a
 * per-channel source-to-captured ratio from them; Clone deep-copies the shape and both averages.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;

namespace BELNEREN.Core.Models.AutoContrast
{
    public class ShapeAutoContrast
    {
        public string ShapeID => this.Shape?.ID ?? "";
        private IShape Shape { get; }
        private AvgValue SourceImageAverage { get;  }
        private AvgValue CapturedImageAverage { get; }
        public AvgValue AutoContrastRatio
        {
            get
            {
                // Each channel is source over captured, so source 120 and captured 60 give 2; a
                // captured channel of 0 gives 0 instead of dividing by zero.
                double calcRedRatio = CapturedImageAverage.R == 0 ? 0 : SourceImageAverage.R / CapturedImageAverage.R;
                double calcGreenRatio = CapturedImageAverage.G == 0 ? 0 : SourceImageAverage.G / CapturedImageAverage.G;
                double calcBlueRatio = CapturedImageAverage.B == 0 ? 0 : SourceImageAverage.B / CapturedImageAverage.B;

                return new AvgValue(calcRedRatio, calcGreenRatio, calcBlueRatio);
            }
        }

        public ShapeAutoContrast(IShape shape, AvgValue sourceImageAverage, AvgValue capturedImageAverage)
        {
            this.Shape = shape;
            this.SourceImageAverage = sourceImageAverage;
            this.CapturedImageAverage = capturedImageAverage;
        }

        public ShapeAutoContrast Clone()
        {
            return new ShapeAutoContrast(this.Shape.Clone(), SourceImageAverage.Clone(), CapturedImageAverage.Clone());
        }
    }
}
