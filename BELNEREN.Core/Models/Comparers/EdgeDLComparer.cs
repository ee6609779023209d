/*
 * Scores a shape by running an edge-filtered capture through a trained classifier and trimming the
 * shape's comparison points in proportion to the prediction. Compare filters the capture with the
 * configured method and sensitivity, collects the shape's points from the source and filtered
 * images, and sends a preview. It returns null when the training model file is missing. Otherwise
 * it fills the shared point total if unset, predicts on a worker thread with an ANN or SVM
 * predictor chosen by IsAnn, and keeps the share of points the prediction gives.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Filter;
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
    public class EdgeDLComparer : IComparer, IDisposable
    {
        /// <summary>
        /// True selects the ANN predictor and false the SVM predictor; its negation is also passed
        /// to ToANNData.
        /// </summary>
        public bool IsAnn { get; }
        public EdgeDLComparer(bool isAnn)
        {
            IsAnn = isAnn;
        }

        public Action<IImage?, IImage?>? Preview { get; set; }

        public async Task<BELNERENResult?> Compare(IImage? source, IImage? captured, IShape? shape, List<IShape> childrenShapes, BELNERENResults results, Rectangle shapeBound, BELNERENSetting? belnerenSetting)
        {
            var threshold = belnerenSetting.ComparisonSensitivity;
            using (MainFilter filter = new MainFilter(belnerenSetting.ComparisonMethod))
            {
                // The third filter argument is 0; the filtered image is disposed when this block
                // ends, so the preview receives a clone.
                using (var edgeCaptured = filter.Applay(captured, threshold, 0))
                {
                    var result = new BELNERENResult(belnerenSetting.ID) { ComparisonPoints = await source.ShowOnlyShapePoints(edgeCaptured, shape, childrenShapes) };
                    Preview?.Invoke(source.Clone(), edgeCaptured.Clone());
                    // The preview is already sent, so a missing model file still shows the
                    // filtered image but yields no result.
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
                        // ToANNData is called with the negation of IsAnn, so the two predictors
                        // get data built with opposite flags.
                        predict = predictor.Predict(edgeCaptured.ToANNData(!IsAnn), belnerenSetting.TrainingModel);
                    });
                    var max = predict.Result;
                    // The prediction is scaled to a point count. For example, 0.4 over 100 points
                    // keeps 40 points under CompareMatching and 60 under CompareNotMatching. The
                    // fraction is truncated, and values outside 0 to 1 make RemoveRange throw. The
                    // count is taken from this list, not from a shared total an earlier comparer set.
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
            }
        }
        public void Dispose() { }
    }
}
