/*
 * Trains a linear C-SVC classifier on labelled feature vectors and saves it to a new file. It
 * returns a TrainingModel whose FilePath points to that file. Null images are skipped, each
 * remaining sample becomes one input row with a -1 or +1 label, and any exception leaves FilePath
 * null.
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
    public class SVMTrainer : ITrainer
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
                // Input width is the longest image. If all images are null, Max throws and the
                // catch leaves FilePath null.
                var maxInputLength = trainingData.Where(x => x.Image != null).Max(x => x.Image.Length);
                var lastLayer = 1;

                using (var svm = new SVM())
                {
                    // A C of 100 penalises misclassified training samples heavily, favouring a
                    // tight fit over a wide margin.
                    svm.C = 100;
                    svm.Type = SVM.SvmType.CSvc;
                    svm.Gamma = 0.005;
                    svm.SetKernel(SVM.SvmKernelType.Linear);
                    // The iteration cap and tolerance come from the caller, and Eps is already
                    // scaled down by TrainingParameters.
                    svm.TermCriteria = new MCvTermCriteria(trainingParameters.MaxIterations, trainingParameters.Eps);

                    var inputSize = trainingData.Where(x => x.Image != null).Count();

                    if (inputSize > 0)
                    {
                        using (var input = new Matrix<float>(inputSize, maxInputLength))
                        using (var output = new Matrix<int>(inputSize, lastLayer))
                        {
                            var index = 0;
                            foreach (var data in trainingData)
                            {
                                if (data.Image != null)
                                {
                                    var matrix = new Matrix<float>(data.Image);
                                    var inputRow = input.GetRow(index);
                                    // Each image is read to maxInputLength entries, so all images
                                    // are assumed to share one length.
                                    for (var i = 0; i < maxInputLength; i++)
                                    {
                                        inputRow[0, i] = matrix[i, 0];
                                    }

                                    // A Result above 0 gives class +1; zero or negative gives -1.
                                    output[index, 0] = data.Result > 0 ? 1 : -1;

                                    index++;
                                }
                            }

                            using (var trainData = new TrainData(input, DataLayoutType.RowSample, output))
                            {
                                svm.Train(trainData);
                            }

                            var trainingFilePath = Config.GenerateTrainingFilePath();
                            svm.Save(trainingFilePath);

                            // Assigned only after Save succeeds, so a failed save leaves FilePath
                            // null.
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
