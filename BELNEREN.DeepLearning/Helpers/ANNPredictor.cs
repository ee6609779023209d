/*
 * Scores one feature vector with a saved neural network and returns a value from 0 to 1. It falls
 * back to 0.5 for a null image, a missing file, an absent node or any exception. The model file is
 * opened once and kept in the shared path-keyed cache, while each call builds and disposes its own
 * network around it.
 */
using BELNEREN.DeepLearning.Interfaces;
using BELNEREN.DeepLearning.Models;
using Emgu.CV;
using Emgu.CV.ML;
using System;
using System.IO;
using System.Linq;

namespace BELNEREN.DeepLearning.Helpers
{
    public class ANNPredictor : IPredictor
    {
        public PredictingData Predict(float[] capturedImage, TrainingModel trainingModel)
        {
            var predictingData = new PredictingData() { Result = 0.5f };

            if (capturedImage == null)
            {
                return predictingData;
            }

            // The vector should have as many values as the input layer, which the trainer sized
            // from its longest image.
            var maxInputLength = capturedImage.Length;

            using (var ann = new ANN_MLP())
            {
                FileStorage storage = null;
                // A null FilePath (a failed or empty training) loads no storage.
                if (trainingModel.FilePath != null && CachedData.LoadedStorages.ContainsKey(trainingModel.FilePath))
                {
                    storage = CachedData.LoadedStorages[trainingModel.FilePath];
                }
                else if (File.Exists(trainingModel.FilePath))
                {
                    // Each training saves under a new GUID path, so a later training does not
                    // replace a cached entry.
                    storage = new FileStorage(trainingModel.FilePath, FileStorage.Mode.Read);
                    CachedData.LoadedStorages[trainingModel.FilePath] = storage;
                }
                
                if (storage != null)
                {
                    try
                    {
                        // ANN_MLP models are stored under this node name, so a file from the SVM
                        // trainer yields 0.5.
                        using (var node = storage.GetNode("opencv_ml_ann_mlp"))
                        {
                            if (node != null && !node.IsEmpty)
                            {
                                ann.Read(node);

                                using (var result = new Matrix<float>(1, 1))
                                using (var input = new Matrix<float>(1, maxInputLength))
                                {
                                    var matrix = new Matrix<float>(capturedImage);
                                    var inputRow = input.GetRow(0);
                                    for (var i = 0; i < maxInputLength; i++)
                                    {
                                        inputRow[0, i] = matrix[i, 0];
                                    }

                                    ann.Predict(input, result);
                                    // Targets were -1 and +1, so the output is shifted by 1,
                                    // clamped to 0..2 and halved: -1 gives 0, 0.6 gives 0.8, and
                                    // 1.3 gives 1.
                                    var prediction = Math.Min(2, Math.Max(0, result.Data[0, 0] + 1));

                                    predictingData.Result = prediction / 2.0f;
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            return predictingData;
        }
    }
}
