// Stands in for Emgu.CV's SURF (Emgu.CV.XFeatures2D), Feature2D and FlannBasedMatcher (Emgu.CV.Features2D),
// LinearIndexParams and SearchParams (Emgu.CV.Flann) and the vectors of key points and matches (Emgu.CV.Util),
// handed on to OpenCvSharp.
using Emgu.CV.Flann;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Collections.Generic;

namespace Emgu.CV.Util
{
    public class VectorOfKeyPoint : IDisposable
    {
        internal OpenCvSharp.KeyPoint[] KeyPoints { get; set; } = new OpenCvSharp.KeyPoint[0];

        public int Size { get { return KeyPoints.Length; } }

        /// <summary>
        /// Dispose does nothing in this stub, because the key points sit in a managed array, while
        /// Emgu.CV's vector frees its native memory here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class VectorOfDMatch : IDisposable
    {
        internal MDMatch[] Matches { get; set; } = new MDMatch[0];

        public int Size { get { return Matches.Length; } }

        public MDMatch this[int index] { get { return Matches[index]; } }

        public void Dispose()
        {
        }
    }

    public class VectorOfVectorOfDMatch : IDisposable
    {
        internal List<VectorOfDMatch> Items { get; } = new List<VectorOfDMatch>();

        public int Size { get { return Items.Count; } }

        public VectorOfDMatch this[int index] { get { return Items[index]; } }

        public void Dispose()
        {
        }
    }
}

namespace Emgu.CV.Flann
{
    public interface IIndexParams : IDisposable
    {
    }

    /// <summary>Brute-force (linear) search.</summary>
    public class LinearIndexParams : IIndexParams
    {
        internal OpenCvSharp.Flann.IndexParams Params { get; private set; } = new OpenCvSharp.Flann.LinearIndexParams();

        public void Dispose()
        {
            Params?.Dispose();
            Params = null;
        }
    }

    public class SearchParams : IDisposable
    {
        internal OpenCvSharp.Flann.SearchParams Params { get; private set; }

        public SearchParams(int checks = 32, float eps = 0, bool sorted = true)
        {
            Params = new OpenCvSharp.Flann.SearchParams(checks, eps, sorted);
        }

        public void Dispose()
        {
            Params?.Dispose();
            Params = null;
        }
    }
}

namespace Emgu.CV.Features2D
{
    /// <summary>A key point detector and descriptor extractor.</summary>
    public abstract class Feature2D : IDisposable
    {
        internal OpenCvSharp.Feature2D Detector { get; set; }

        /// <summary>Finds the key points of image and computes their descriptors (one row per key point).</summary>
        public void DetectAndCompute(IInputArray image, IInputArray mask, VectorOfKeyPoint keyPoints, IOutputArray descriptors, bool useProvidedKeyPoints)
        {
            OpenCvSharp.KeyPoint[] kps = useProvidedKeyPoints ? keyPoints.KeyPoints : null;
            Detector.DetectAndCompute(CvArrays.ToCv(image), CvArrays.ToCv(mask), out kps, CvArrays.ToCv(descriptors), useProvidedKeyPoints);
            keyPoints.KeyPoints = kps ?? new OpenCvSharp.KeyPoint[0];
        }

        public void Dispose()
        {
            Detector?.Dispose();
            Detector = null;
        }
    }

    public class FlannBasedMatcher : IDisposable
    {
        private OpenCvSharp.FlannBasedMatcher matcher;

        public FlannBasedMatcher(IIndexParams indexParams, SearchParams search)
        {
            // In this stub, index parameters of any type other than LinearIndexParams reach
            // OpenCvSharp as null, while Emgu.CV passes on the parameters it is given.
            matcher = new OpenCvSharp.FlannBasedMatcher((indexParams as LinearIndexParams)?.Params, search?.Params);
        }

        /// <summary>Adds descriptors (one per row) to the train set.</summary>
        public void Add(IInputArray modelDescriptors)
        {
            matcher.Add(new[] { CvArrays.ToCv(modelDescriptors) });
        }

        /// <summary>For each query row, its k nearest train rows, nearest first.</summary>
        public void KnnMatch(IInputArray queryDescriptors, VectorOfVectorOfDMatch matches, int k, IInputArray mask, bool compactResult = false)
        {
            var found = matcher.KnnMatch(CvArrays.ToCv(queryDescriptors), k, mask == null ? null : new[] { CvArrays.ToCv(mask) }, compactResult);
            matches.Items.Clear();
            foreach (var row in found)
            {
                var v = new VectorOfDMatch { Matches = new MDMatch[row.Length] };
                for (int i = 0; i < row.Length; i++)
                {
                    v.Matches[i] = new MDMatch { QueryIdx = row[i].QueryIdx, TrainIdx = row[i].TrainIdx, ImgIdx = row[i].ImgIdx, Distance = row[i].Distance };
                }
                matches.Items.Add(v);
            }
        }

        public void Dispose()
        {
            matcher?.Dispose();
            matcher = null;
        }
    }
}

namespace Emgu.CV.XFeatures2D
{
    /// <summary>SURF key points and descriptors (64 values, or 128 when extended).</summary>
    public class SURF : Emgu.CV.Features2D.Feature2D
    {
        public SURF(double hessianThresh, int nOctaves = 4, int nOctaveLayers = 2, bool extended = true, bool upright = false)
        {
            Detector = OpenCvSharp.XFeatures2D.SURF.Create(hessianThresh, nOctaves, nOctaveLayers, extended, upright);
        }
    }
}
