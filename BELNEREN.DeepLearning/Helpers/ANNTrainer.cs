/*
 * Trains a three-layer neural network on labelled feature vectors and saves it to a new file. It
 * returns a TrainingModel whose FilePath points to that file. Null images are skipped, and every
 * other sample becomes one input row with a -1 or +1 target. Any failure leaves FilePath null
 * instead of throwing.
 */
using BELNEREN.DeepLearning.Interfaces;
using BELNEREN.DeepLearning.Models;
using Emgu.CV;
using Emgu.CV.ML;
using Emgu.CV.ML.MlEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEREN.DeepLearning.Helpers
{
    public class ANNTrainer : ITrainer
    {
        public TrainingModel Train(List<TrainingData> trainingData, TrainingParameters trainingParameters)
        {
            var trainingModel = new TrainingModel();

            if (trainingData == null || !trainingData.Any())
            {
                return trainingModel;
            }

            try
            {
                // The input layer is sized to the longest image. If every image is null, Max
                // throws on the empty sequence and the catch leaves FilePath null.
                var maxInputLength = trainingData.Where(x => x.Image != null).Max(x => x.Image.Length);
                // The hidden layer is twice the input width: 100 inputs give layers of 100, 200
                // and 1.
                var layerHiden1 = maxInputLength * 2;
                var lastLayer = 1;

                using (var layers = new Matrix<int>(new[] { maxInputLength, layerHiden1, lastLayer }))
                using (var mat = layers.Mat)
                using (var ann = new ANN_MLP())
                {
                    ann.SetLayerSizes(mat);
                    // A symmetric sigmoid with both parameters set to 1 outputs within -1..1,
                    // matching the targets set below.
                    ann.SetActivationFunction(ANN_MLP.AnnMlpActivationFunction.SigmoidSym, 1, 1);
                    ann.TermCriteria = new MCvTermCriteria(trainingParameters.MaxIterations, trainingParameters.Eps);
                    // Backpropagation uses a weight-gradient scale of 0.1 and a momentum of 0.1.
                    ann.SetTrainMethod(ANN_MLP.AnnMlpTrainMethod.Backprop, 0.1, 0.1);

                    var inputSize = trainingData.Where(x => x.Image != null).Count();

                    if (inputSize > 0)
                    {
                        using (var input = new Matrix<float>(inputSize, maxInputLength))
                        using (var output = new Matrix<float>(inputSize, lastLayer))
                        {
                            var index = 0;
                            foreach (var data in trainingData)
                            {
                                if (data.Image != null)
                                {
                                    var matrix = new Matrix<float>(data.Image);
                                    // index counts only non-null samples, so rows are filled
                                    // without gaps.
                                    var inputRow = input.GetRow(index);
                                    // Reads maxInputLength values from each image, so all images
                                    // are assumed to share one length.
                                    for (var i = 0; i < maxInputLength; i++)
                                    {
                                        inputRow[0, i] = matrix[i, 0];
                                    }

                                    // A Result above 0 is the positive class; 0 and negatives
                                    // become -1.
                                    output[index, 0] = data.Result > 0 ? 1 : -1;

                                    index++;
                                }
                            }

                            using (var trainData = new TrainData(input, DataLayoutType.RowSample, output))
                            {
                                ann.Train(trainData);
                            }

                            var trainingFilePath = Config.GenerateTrainingFilePath();
                            ann.Save(trainingFilePath);

                            // Set only after Save returns, so a failed save keeps FilePath null.
                            trainingModel.FilePath = trainingFilePath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return trainingModel;
        }
    }
}
