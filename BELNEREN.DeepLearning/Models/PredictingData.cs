/*
 * Holds one prediction score, from 0 to 1 in the shown predictors.
 */
using System;

namespace BELNEREN.DeepLearning.Models
{
    public class PredictingData : IDisposable
    {
        public float Result { get; set; }

        public void Dispose()
        {
           
        }
    }
}
