/*
 * Builds a repeatable set of 40 labelled vectors, trains an SVM and an ANN on that same set, and
 * scores one fresh vector per label with each model; the exit code reports whether both trainers
 * returned a model with a file path.
 */
using BELNEREN.DeepLearning;
using BELNEREN.DeepLearning.Helpers;
using BELNEREN.DeepLearning.Models;
using System;
using System.Collections.Generic;

namespace DeepLearning.Example
{
    /// <summary>
    /// Makes a small labelled set (vectors of 8 values: "bright" ones are good, "dark" ones bad), trains an SVM and
    /// an ANN on it, saves both models under the training directory and scores two new vectors with each.
    /// </summary>
    static class Program
    {
        static float[] Vector(Random random, float level)
        {
            var v = new float[8];
            for (int i = 0; i < v.Length; i++)
            {
                // NextDouble is in [0, 1), so each value lies in [level - 0.1, level + 0.1); for
                // level 0.8 that is [0.7, 0.9), which never overlaps the [0.1, 0.3) of level 0.2.
                v[i] = level + (float)(random.NextDouble() * 0.2 - 0.1);
            }
            return v;
        }

        static int Main(string[] args)
        {
            Config.TrainingDataDirectory = args.Length > 0 ? args[0] : "TrainingData";

            // A fixed seed gives the same set and test vectors on every run.
            var random = new Random(1);
            var set = new List<TrainingData>();
            // Each pass adds one vector of each label, so 20 passes give 40 vectors, 20 per label.
            for (int i = 0; i < 20; i++)
            {
                set.Add(new TrainingData { Image = Vector(random, 0.8f), Result = 1 });
                set.Add(new TrainingData { Image = Vector(random, 0.2f), Result = 0 });
            }
            Console.WriteLine($"Training set: {set.Count} vectors of {set[0].Image.Length} values");

            var parameters = new TrainingParameters();
            // Drawn from the same generator after the training set, so these are new vectors near
            // each label's level.
            var good = Vector(random, 0.75f);
            var bad = Vector(random, 0.25f);

            TrainingModel svm = new SVMTrainer().Train(set, parameters);
            Console.WriteLine($"SVM model: {svm.FilePath ?? "(none)"}");
            Console.WriteLine($"SVM score  good vector: {new SVMPredictor().Predict(good, svm).Result:0.000}  bad vector: {new SVMPredictor().Predict(bad, svm).Result:0.000}");

            TrainingModel ann = new ANNTrainer().Train(set, parameters);
            Console.WriteLine($"ANN model: {ann.FilePath ?? "(none)"}");
            Console.WriteLine($"ANN score  good vector: {new ANNPredictor().Predict(good, ann).Result:0.000}  bad vector: {new ANNPredictor().Predict(bad, ann).Result:0.000}");

            // Exits with 1 when either model came back without a file path.
            return svm.FilePath != null && ann.FilePath != null ? 0 : 1;
        }
    }
}
