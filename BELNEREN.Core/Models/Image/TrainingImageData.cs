/*
 * Pairs a training image with its float result; Dispose releases and clears the image, and Clone
 * copies the result and clones the image.
 */
using System;

namespace BELNEREN.Core.Models.Image
{
    public class TrainingImageData :IDisposable
    {
        public ImageData? ImageData { get; set; }
        public float Result { get; set; }

        public void Dispose()
        {
            this.ImageData?.Dispose();
            // Clearing the reference makes a repeated Dispose call do nothing.
            this.ImageData = null;
        }
        
        public TrainingImageData Clone()
        {
            return new TrainingImageData() { Result = this.Result, ImageData = this.ImageData?.Clone() };
        }
    }
}
