/*
 * Picks which stored reference image best matches a captured image and returns its integer key, or
 * -1 when nothing can be chosen. FindMostMatchingReferanceImage handles the trivial cases first.
 * It then dispatches, by the configured selection method, either to a brightness comparison or to
 * feature matching. Both run on a thread-pool task and read only the captured image and the list
 * passed in.
 */
using BELNEREN.Core.Enums;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Image;
using Emgu.CV;
using Emgu.CV.Features2D;
using Emgu.CV.Flann;
using Emgu.CV.Util;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Helpers
{
    public static class ReferanceSelectionHelper
    {
        public static async Task<int> FindMostMatchingReferanceImage(IImage capturedImage, List<KeyValuePair<int, ImageData>> allImagesData)
        {
            if (capturedImage == null || capturedImage.IsEmpty)
                return -1;
            if (allImagesData == null || !allImagesData.Any())
                return -1;
            // With a single reference there is nothing to compare, so its key is returned without
            // computing brightness or features.
            if (allImagesData.Count == 1)
                return allImagesData.First().Key;

            if (GeneralSettingsHelper.ReferanceSelectionMethod == ReferanceSelectionMethod.ByFeatures)
                return await findMostFeatureMatchingImage(capturedImage, allImagesData);
            else
                return await findNeerBrightnesMatchingImage(capturedImage, allImagesData);
        }

        private static async Task<int> findNeerBrightnesMatchingImage(IImage capturedImage, List<KeyValuePair<int, ImageData>> allImagesData)
        {
            int matchIndex = -1;
            await Task.Run(() =>
            {
                double cBrightness = capturedImage.ImageBrightness();
                var sortedData = allImagesData.OrderBy(x => x.Value.ImageBrightnes);
                var prevItem = sortedData.Where(x => x.Value.ImageBrightnes < cBrightness).LastOrDefault();
                // Splits the sorted references around the captured brightness. prevItem is the
                // brightest reference below it and nextItem the darkest one at or above it. A
                // missing side comes back as a default pair whose Value is null.
                var nextItem = sortedData.Where(x => x.Value.ImageBrightnes >= cBrightness).FirstOrDefault();
                if (prevItem.Value == null && nextItem.Value != null)
                {
                    matchIndex = nextItem.Key;
                }
                else if (prevItem.Value != null && nextItem.Value == null)
                {
                    matchIndex = prevItem.Key;
                }
                else
                {
                    double prevDf = (cBrightness - prevItem.Value.ImageBrightnes);
                    double nextDf = (nextItem.Value.ImageBrightnes - cBrightness);
                    // Takes the closer neighbour, and a tie goes to the darker one. For example, a
                    // capture at 120 with references at 100 and 130 gives prevDf 20 and nextDf 10,
                    // so the 130 reference wins.
                    if (prevDf > nextDf)
                    {
                        matchIndex = nextItem.Key;
                    }
                    else
                        matchIndex = prevItem.Key;
                }
            });
            return matchIndex;
        }

        private static async Task<int> findMostFeatureMatchingImage(IImage capturedImage, List<KeyValuePair<int, ImageData>> allImagesData)
        {
            int matchIndex = -1;

            await Task.Run(() =>
            {
                using(var cd = capturedImage.ComputeDescriptors())
                {
                    // KnnMatch below asks for two neighbours among the captured descriptors, so
                    // fewer than two key points leaves the result at -1.
                    if (cd == null || cd.MKeyPointsCount <= 1)
                        return;

                    using (var cadmat = cd.DescriptionsAsInputArray)
                    {
                        var scores = new List<KeyValuePair<int, float>>();

                        using (LinearIndexParams ip = new LinearIndexParams())
                        using (SearchParams sp = new SearchParams(32, 0, true))
                        using (var matcher = new FlannBasedMatcher(ip, sp))
                        {
                            // The captured descriptors form the matcher's training set, and each
                            // reference is then queried against it.
                            matcher.Add(cadmat);

                            foreach(var item in allImagesData)
                            {
                                var rd = item.Value.KeyPointsDescriptions;
                                if (rd == null || rd.MKeyPointsCount <= 0)
                                    continue;

                                using (var rdmat = rd.DescriptionsAsInputArray)
                                {
                                    if (rdmat == null)
                                        continue;

                                    using (VectorOfVectorOfDMatch matches = new VectorOfVectorOfDMatch())
                                    {
                                        int maxIn = System.Math.Min(cd.MKeyPointsCount, rd.MKeyPointsCount);
                                        int goodMatches = 0;

                                        matcher.KnnMatch(rdmat, matches, 2, null);

                                        for (int ii = 0; ii < matches.Size; ii++)
                                        {
                                            var mats = matches[ii];
                                            
                                            // This ratio test counts a match only when its best
                                            // distance is under 0.6 of the second-best distance.
                                            if (mats[0].Distance < 0.6 * mats[1].Distance)
                                                goodMatches++;
                                        }

                                        // The score is the count of good matches relative to the
                                        // smaller key-point count, capped at 100. For example, 200
                                        // captured points, 50 reference points and 40 good matches
                                        // give 40 * 100 / 50 = 80.
                                        scores.Add(new KeyValuePair<int, float>(item.Key, System.Math.Min(100.0f, goodMatches * 100.0f / maxIn)));
                                    }
                                }
                            }

                            // If every score is zero the result stays -1. Otherwise the highest
                            // score wins, and a tie goes to the earlier reference in the list
                            // because the sort keeps input order.
                            if (scores.Any(x => x.Value > 0))
                            {
                                var maxItem = scores.OrderByDescending(x => x.Value);
                                matchIndex = maxItem.FirstOrDefault().Key;
                            }
                        }
                    }
                }
            });

            return matchIndex;
        }
    }
}
