/*
 * Scores a shape by computing a perceptual hash of the captured image, feeding it to a trained
 * classifier, and keeping the share of the shape's comparison points the prediction sets. Compare
 * gathers the shape's points from source and capture, sends a preview, and returns null when the
 * training model file is missing. Otherwise it fills the shared point total if unset, picks an ANN
 * or SVM predictor from IsAnn, and predicts on a worker thread.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.DeepLearning.Helpers;
using BELNEREN.DeepLearning.Interfaces;
using BELNEREN.DeepLearning.Models;
using BELNEREN.Core.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace BELNEREN.Core.Models.Comparers
{
    public class PerceptualDLComparer : IComparer, IDisposable
    {
        public bool IsAnn { get; }
        public PerceptualDLComparer(bool isAnn)
        {
            IsAnn = isAnn;
        }

        public Action<IImage?, IImage?>? Preview { get; set; }

        public async Task<BELNERENResult?> Compare(IImage? source, IImage? captured, IShape? shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting? belnerenSetting)
        {
            var result = new BELNERENResult(belnerenSetting.ID) { ComparisonPoints = await source.ShowOnlyShapePoints(captured, shape, childrenShapes) };
            Preview?.Invoke(source.Clone(), captured.Clone());
            // The preview is already sent, so a missing model file still updates the display but
            // yields no result.
            if (belnerenSetting.TrainingModel == null || !File.Exists(belnerenSetting.TrainingModel.FilePath)) return null;
            if (results.TotalPointsInShape == 0)
            {
                results.TotalPointsInShape = result.ComparisonPoints.Count;
            }
            PredictingData predict = null;
            await Task.Run(() =>
            {
                IPredictor? predictor = null;
                if (IsAnn)
                {
                    predictor = new ANNPredictor();
                }
                else
                {
                    predictor = new SVMPredictor();
                }
                // The cast throws if SystemImage is not a Bitmap; the bitmap is disposed once the
                // hash is taken.
                using (var bit = (Bitmap)captured.SystemImage)
                {
                    var hashCode = ImageHashingHelper.CalculateFlotedPHash(bit);
                    predict = predictor.Predict(hashCode, belnerenSetting.TrainingModel);
                }
            });
            var max = predict.Result;
            // The prediction is scaled to a point count. For example, 0.75 over 200 points keeps
            // 150 points under CompareMatching and 50 under CompareNotMatching. A prediction
            // outside 0 to 1 makes RemoveRange throw. The count is taken from this list, not from
            // a shared total an earlier comparer set.
            var min = (int)(max * result.ComparisonPoints.Count);
            // Comparison types other than these two leave every point in place.
            if (belnerenSetting.ComparisonType == ComparisonType.CompareMatching)
            {
                result.ComparisonPoints.RemoveRange(min, Math.Max(0, result.ComparisonPoints.Count - min));
            }
            else if (belnerenSetting.ComparisonType == ComparisonType.CompareNotMatching)
            {
                result.ComparisonPoints.RemoveRange(Math.Max(0, result.ComparisonPoints.Count - min), min);
            }
            return result;
        }
        public void Dispose() { }
    }
}
