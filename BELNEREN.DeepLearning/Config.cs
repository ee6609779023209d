/*
 * Returns a new GUID-named .txt path under TrainingDataDirectory, creating the directory first
 * when it is missing.
 */
using System;
using System.IO;

namespace BELNEREN.DeepLearning
{
    public static class Config
    {
        public static string TrainingDataDirectory { get; set; } = "TrainingData";

        public static string GenerateTrainingFilePath()
        {
            // Any failure creating the directory is ignored, and the path is still returned.
            try
            {
                if (!Directory.Exists(TrainingDataDirectory))
                {
                    Directory.CreateDirectory(TrainingDataDirectory);
                }
            }
            catch { }

            var fileName = Guid.NewGuid().ToString();

            return Path.Combine(TrainingDataDirectory, fileName + ".txt");
        }
    }
}
