/*
 * Trains each of the two model kinds, SVM and ANN, through the shared ITrainer and IPredictor
 * interfaces. It checks that training writes a model file and that the predictor scores vectors
 * from two separated clusters near 1 and near 0. It also checks the fallback for no training data
 * and for a model file that does not exist. The static constructor points
 * Config.TrainingDataDirectory at a temp folder before any test runs, so model files are written
 * there.
 */
using BELNEREN.DeepLearning;
using BELNEREN.DeepLearning.Helpers;
using BELNEREN.DeepLearning.Interfaces;
using BELNEREN.DeepLearning.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BELNEREN.Tests
{
    /// <summary>SVM and ANN: train on labelled vectors, save the model, load it back and score vectors.</summary>
    public class DeepLearningTests
    {
        static DeepLearningTests()
        {
            // Runs once before the first test in the class, so every Train call in both theories
            // writes under this temp folder.
            Config.TrainingDataDirectory = Path.Combine(Path.GetTempPath(), "belneren-dl-tests");
        }

        static (ITrainer, IPredictor) Pair(string kind)
        {
            // Any kind other than "SVM" gets the ANN pair; the casts give both branches of the
            // conditional the same tuple type.
            return kind == "SVM" ? ((ITrainer)new SVMTrainer(), (IPredictor)new SVMPredictor()) : (new ANNTrainer(), new ANNPredictor());
        }

        static float[] Vector(Random random, float level)
        {
            var v = new float[6];
            for (int i = 0; i < v.Length; i++)
            {
                // Each of the six components is the level plus noise in [-0.1, 0.1), so level 0.8
                // gives values in [0.7, 0.9) and level 0.2 gives [0.1, 0.3), and the two classes
                // never overlap.
                v[i] = level + (float)(random.NextDouble() * 0.2 - 0.1);
            }
            return v;
        }

        [Theory]
        [InlineData("SVM")]
        [InlineData("ANN")]
        public void SeparableSetIsClassifiedAfterSaveAndLoad(string kind)
        {
            var (trainer, predictor) = Pair(kind);
            // A fixed seed makes the vectors, and so the trained model, the same on every run.
            var random = new Random(3);
            var set = new List<TrainingData>();
            for (int i = 0; i < 15; i++)
            {
                set.Add(new TrainingData { Image = Vector(random, 0.8f), Result = 1 });
                // Result 0 counts as the negative class, like -1.
                set.Add(new TrainingData { Image = Vector(random, 0.2f), Result = 0 });
            }

            var model = trainer.Train(set, new TrainingParameters());

            Assert.True(File.Exists(model.FilePath));
            // The probe vectors at 0.75 and 0.25 fall inside the positive and negative clusters,
            // so results above 0.8 and below 0.2 show the predictor used the model saved at
            // model.FilePath.
            Assert.True(predictor.Predict(Vector(random, 0.75f), model).Result > 0.8f);
            Assert.True(predictor.Predict(Vector(random, 0.25f), model).Result < 0.2f);
        }

        [Theory]
        [InlineData("SVM")]
        [InlineData("ANN")]
        public void NoDataGivesNoModelAndMissingModelGivesHalf(string kind)
        {
            var (trainer, predictor) = Pair(kind);

            Assert.Null(trainer.Train(null, new TrainingParameters()).FilePath);
            Assert.Null(trainer.Train(new List<TrainingData>(), new TrainingParameters()).FilePath);
            var missing = new TrainingModel { FilePath = Path.Combine(Config.TrainingDataDirectory, "missing.txt") };
            // 0.5 is the expected neutral score both when the model file does not exist and when
            // the model's path is null.
            Assert.Equal(0.5f, predictor.Predict(new float[6], missing).Result);
            Assert.Equal(0.5f, predictor.Predict(new float[6], trainer.Train(null, new TrainingParameters())).Result);
        }
    }
}
