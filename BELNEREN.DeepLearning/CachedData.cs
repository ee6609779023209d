/*
 * Caches opened model files by path so both predictors reuse them.
 */
using Emgu.CV;
using System.Collections.Generic;

namespace BELNEREN.DeepLearning
{
    static class CachedData
    {
        internal static Dictionary<string, FileStorage> LoadedStorages { get; } = new Dictionary<string, FileStorage>();
    }
}
