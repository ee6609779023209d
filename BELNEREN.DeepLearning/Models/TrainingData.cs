/*
 * One training sample: a feature vector and a label whose sign picks the class.
 */
using System;

namespace BELNEREN.DeepLearning.Models
{
    public class TrainingData : IDisposable
    {
        public float[] Image { get; set; }

        public float Result { get; set; }

        public void Dispose()
        {
            Image = null;
        }
    }
}
