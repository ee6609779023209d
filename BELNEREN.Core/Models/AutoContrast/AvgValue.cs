namespace BELNEREN.Core.Models.AutoContrast
{
    /// <summary>
    /// Per-channel averages of an image region, or per-channel ratios between two such averages.
    /// I is the gray value of R, G and B (a gray image has R = G = B = I).
    /// </summary>
    public class AvgValue
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }

        /// <summary>
        /// Gray intensity, weighted as DoubleExtensions.ToGray does.
        /// </summary>
        public double I => R * 0.3 + G * 0.59 + B * 0.11;

        /// <summary>
        /// All zero: nothing measured.
        /// </summary>
        public bool IsEmpty => R == 0 && G == 0 && B == 0;

        public AvgValue() { }

        public AvgValue(double r, double g, double b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Copies in place, so holders of this object see the new values.
        /// </summary>
        public void Set(AvgValue value)
        {
            if (value == null) return;
            R = value.R;
            G = value.G;
            B = value.B;
        }

        public AvgValue Clone() => new AvgValue(R, G, B);
    }
}
