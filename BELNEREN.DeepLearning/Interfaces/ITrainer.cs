/*
 * Contract for training on labelled vectors and returning a model naming the saved file.
 */
using BELNEREN.DeepLearning.Models;
using System.Collections.Generic;

namespace BELNEREN.DeepLearning.Interfaces
{
    public interface ITrainer
    {
        TrainingModel Train(List<TrainingData> trainingData, TrainingParameters trainingParameters);
    }
}
