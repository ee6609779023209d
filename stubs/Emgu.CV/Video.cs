// Stands in for Emgu.CV's VideoCapture and VideoWriter, handed on to OpenCvSharp's (a camera device index or a
// video/image file; FFmpeg writes the videos).
using Emgu.CV.CvEnum;
using System;
using System.Drawing;

namespace Emgu.CV
{
    public class VideoCapture : IDisposable
    {
        private OpenCvSharp.VideoCapture capture;

        /// <summary>Opens camera device camIndex; IsOpened tells whether it could.</summary>
        public VideoCapture(int camIndex = 0)
        {
            capture = new OpenCvSharp.VideoCapture(camIndex);
        }

        /// <summary>Opens a video file (or an image file); IsOpened tells whether it could.</summary>
        public VideoCapture(string fileName)
        {
            capture = new OpenCvSharp.VideoCapture(fileName);
        }

        public bool IsOpened { get { return capture != null && capture.IsOpened(); } }

        /// <summary>Whether retrieved frames are mirrored left to right.</summary>
        public bool FlipHorizontal { get; set; }

        /// <summary>Whether retrieved frames are mirrored top to bottom.</summary>
        public bool FlipVertical { get; set; }

        public int Width { get { return (int)GetCaptureProperty(CapProp.FrameWidth); } }

        public int Height { get { return (int)GetCaptureProperty(CapProp.FrameHeight); } }

        public double GetCaptureProperty(CapProp index)
        {
            return capture == null ? 0 : capture.Get((OpenCvSharp.VideoCaptureProperties)index);
        }

        public bool SetCaptureProperty(CapProp property, double value)
        {
            return capture != null && capture.Set((OpenCvSharp.VideoCaptureProperties)property, value);
        }

        /// <summary>The next frame, flipped as set; null when no frame could be grabbed.</summary>
        public Mat QueryFrame()
        {
            if (capture == null || !capture.IsOpened())
            {
                return null;
            }

            var frame = new OpenCvSharp.Mat();
            if (!capture.Read(frame) || frame.Empty())
            {
                frame.Dispose();
                return null;
            }

            if (FlipHorizontal || FlipVertical)
            {
                var code = FlipHorizontal && FlipVertical ? OpenCvSharp.FlipMode.XY : FlipHorizontal ? OpenCvSharp.FlipMode.Y : OpenCvSharp.FlipMode.X;
                OpenCvSharp.Cv2.Flip(frame, frame, code);
            }

            return new Mat(frame, true);
        }

        /// <summary>The next frame at half its width and height (Gaussian pyramid step down); null when none.</summary>
        public Mat QuerySmallFrame()
        {
            using (var frame = QueryFrame())
            {
                if (frame == null)
                {
                    return null;
                }

                var small = new OpenCvSharp.Mat();
                OpenCvSharp.Cv2.PyrDown(frame.CvMat, small);
                return new Mat(small, true);
            }
        }

        public void Dispose()
        {
            capture?.Dispose();
            capture = null;
        }
    }

    public class VideoWriter : IDisposable
    {
        private OpenCvSharp.VideoWriter writer;

        /// <summary>
        /// Opens fileName for writing frames of frameSize at fps with the codec compressionCode (a four-character
        /// code, see Fourcc).
        /// </summary>
        public VideoWriter(string fileName, int compressionCode, double fps, Size size, bool isColor)
        {
            writer = new OpenCvSharp.VideoWriter(fileName, compressionCode, fps, new OpenCvSharp.Size(size.Width, size.Height), isColor);
        }

        /// <summary>The four-character code of a codec, e.g. Fourcc('M','J','P','G').</summary>
        public static int Fourcc(char c1, char c2, char c3, char c4)
        {
            return OpenCvSharp.VideoWriter.FourCC(c1, c2, c3, c4);
        }

        public void Write(Mat frame)
        {
            writer.Write(frame.CvMat);
        }

        /// <summary>Finishes the file.</summary>
        public void Dispose()
        {
            writer?.Dispose();
            writer = null;
        }
    }
}
