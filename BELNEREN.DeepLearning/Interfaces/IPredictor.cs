/*
 * Contract for scoring a feature vector against a trained model's saved file.
 */
using BELNEREN.DeepLearning.Models;

namespace BELNEREN.DeepLearning.Interfaces
{
    public interface IPredictor
    {
        PredictingData Predict(float[] capturedImage, TrainingModel trainingModel);
    }
}
