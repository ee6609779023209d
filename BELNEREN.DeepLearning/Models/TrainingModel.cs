/*
 * Refers to a trained model by its saved file path; a null path means no usable model.
 */
using System;

namespace BELNEREN.DeepLearning.Models
{
    public class TrainingModel:IDisposable
    {
        public string FilePath { get; set; }

        public void Dispose()
        {
            
        }

        public TrainingModel Clone()
        {
            return new TrainingModel() { FilePath = this.FilePath };
        }
    }
}
