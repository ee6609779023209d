namespace BELNEREN.Core.Models.Enhancement
{
    /// <summary>
    /// The wrapper for the algebra threshol, by for all levels : output pixel = alpha * input pixel + beta</summary>
    /// <remarks>But using **saturation** (which means clipping values to 0..255 range)</remarks>
    public class ImageEnhancementThresholds
    {
        /// <summary>
        /// The wrapper for the algebra threshol, by for all levels : output pixel = alpha * input pixel + beta
        /// </summary>
        public int AlphaThreshold { get; set; } = 0;

        /// <summary>
        /// This is the beta term in alpha * input + beta, with the output clipped to 0..255.
        /// </summary>
        public int BetaThreshold { get; set; } = 0;

        public bool ApplyAlphaAndBetaToAll { get; set; } = false;

        public int NoiseThreshold { get; set; } = 0;

        /// <summary>
        /// Only this apply-to-all flag defaults to true. The others default to false.
        /// </summary>
        public bool ApplyNoiseToAll { get; set; } = true;

        public bool AutoContrast { get; set; } = false;
        /// <summary>
        /// An empty string here means no shape id is set.
        /// </summary>
        public string AutoContrastShapeId { get; set; } = "";

        public bool ApplyMedianNoiseToAll { get; set; } = false;
        public bool MedianNoiseFilter { get; set; } = false;

        public ImageEnhancementThresholds Clone()
        {
            // A flat copy of every field; new fields must be added here or clones will lose them.
            ImageEnhancementThresholds res = new ImageEnhancementThresholds { BetaThreshold = BetaThreshold, AlphaThreshold = AlphaThreshold, ApplyAlphaAndBetaToAll = ApplyAlphaAndBetaToAll, NoiseThreshold = NoiseThreshold, ApplyNoiseToAll = ApplyNoiseToAll, AutoContrast = AutoContrast, AutoContrastShapeId = AutoContrastShapeId, MedianNoiseFilter = MedianNoiseFilter, ApplyMedianNoiseToAll = ApplyMedianNoiseToAll };
            return res;
        }
    }
}
