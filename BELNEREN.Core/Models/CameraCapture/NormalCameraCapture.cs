/*
 * Wraps an Emgu CV VideoCapture opened by device index and turns its frames into the project's
 * IImage. Init must run first: it builds the capture and pushes it to its largest supported
 * resolution. Until then, and after Dispose, the capture-backed properties return 0 or false and
 * their setters do nothing. Image and SmallImage share one lock with Dispose, and each converts a
 * frame into its own cached image and hands out a clone. Capture saves one full frame to a file
 * and then reports the path through a callback.
 */
using System;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Helpers;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.CameraCapture
{
    /// <summary>
    /// Live webcam capture by device index, where every Image request reads a new frame.
    /// </summary>
    internal class NormalCameraCapture : ICameraCapture, IDisposable
    {
        public int BitSize => 32;
        public string CameraSerialNumber { get; set; }
        public string CameraModel { get; set; }

        public bool FlipHorizontal
        {
            get
            {
                if (capture != null)
                {
                    return capture.FlipHorizontal;
                }
                return false;
            }
            set
            {
                if (capture != null)
                {
                    capture.FlipHorizontal = value;
                }
            }
        }
        public bool FlipVertical
        {
            get
            {
                if (capture != null)
                {
                    return capture.FlipVertical;
                }
                return false;
            }
            set
            {
                if (capture != null)
                {
                    capture.FlipVertical = value;
                }
            }
        }
        public int Height
        {
            get
            {
                if (capture != null)
                {
                    return capture.Height;
                }
                return 0;
            }
        }

        public bool IsOpened
        {
            get
            {
                if (capture != null)
                {
                    return capture.IsOpened;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when a capture exists but is not open; with no capture it is false, so before
        /// Init both IsBusy and IsOpened read false.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (capture != null)
                {
                    return !capture.IsOpened;
                }
                return false;
            }
        }

        /// <summary>
        /// Cached full-size frame that CopyFromBytesTo fills by reference; this class owns it and
        /// frees it in Dispose.
        /// </summary>
        private IImage image = null;
        public IImage Image
        {
            get
            {
                lock (lockObject)
                {
                    // With no capture the whole null-conditional chain yields null, so nothing is
                    // copied and the last cached frame, or null, is returned.
                    using (Mat mat = capture?.QueryFrame())
                    {
                        // Every frame is converted to 3-channel 16-bit BGR, so the copy below
                        // always sees the same layout whatever depth the camera delivers.
                        using (Image<Bgr, ushort> img = mat?.ToImage<Bgr, ushort>(false))
                        {
                            
                            if (img != null)
                            {
                                // The 3 matches the Bgr channel count, and the scale comes from
                                // the source depth, e.g. 255 for an 8-bit frame; an empty frame
                                // skips this and leaves the cache unchanged.
                                img.Bytes.CopyFromBytesTo(img.Width, img.Height, 3, calcMaxPixelValue(mat.Depth), ref image);
                            }
                        }

                    }
                    // Counted only for full-size frames; SmallImage does not advance it.
                    FramesCount++;
                    // A clone is returned so the caller can dispose its copy while the cache stays
                    // valid for later requests.
                    return image?.Clone();
                }
            }
        }
        /// <summary>
        /// Same mapping as in the video capture: 16-bit and deeper depths scale by 65535, and
        /// others by 255.
        /// </summary>
        private double calcMaxPixelValue(DepthType depth)
        {
            switch (depth)
            {
                case DepthType.Default:
                    // Default leaves the switch and reaches the final return, so it also maps to
                    // 255.
                    break;
                case DepthType.Cv8U:
                case DepthType.Cv8S:
                    return 255;
                case DepthType.Cv16U:
                case DepthType.Cv16S:
                case DepthType.Cv32S:
                case DepthType.Cv32F:
                case DepthType.Cv64F:
                    return 65535;
                default:
                    return 255;
            }
            return 255;
        }

        private IImage smallImage = null;
        public IImage SmallImage
        {
            get
            {
                lock (lockObject)
                {
                    // Small frames fill a separate cache, so full and small requests never
                    // overwrite each other's image.
                    using (Mat mat = capture?.QuerySmallFrame())
                    {
                        using (Image<Bgr, ushort> img = mat?.ToImage<Bgr, ushort>(false))
                        {
                            if (img != null)
                            {
                                img.Bytes.CopyFromBytesTo(img.Width, img.Height, 3, calcMaxPixelValue(mat.Depth), ref smallImage);
                            }
                        }
                    }
                    return smallImage?.Clone();
                }
            }
        }

        public int Width
        {
            get
            {
                if (capture != null)
                {
                    return capture.Width;
                }
                return 0;
            }
        }

        /// <summary>
        /// Guards the capture and both caches so Dispose cannot free them in the middle of a frame
        /// read; the settings properties run without it.
        /// </summary>
        private readonly object lockObject = new object();
        public int Brightness
        {
            get
            {
                if (capture != null)
                {
                    // The reported value is truncated to int and clamped, so 128 reads as 100 and
                    // -5 as 0; the setter passes values through unclamped.
                    return Math.Max(0, Math.Min(100, (int)capture.GetCaptureProperty(CapProp.Brightness)));
                }
                return 0;
            }
            set
            {
                if (capture != null)
                {
                    capture.SetCaptureProperty(CapProp.Brightness, value);
                }
            }
        }
        public int Contrast
        {
            get
            {
                if (capture != null)
                {
                    return Math.Max(0, Math.Min(100, (int)capture.GetCaptureProperty(CapProp.Contrast)));
                }
                return 0;
            }
            set
            {
                if (capture != null)
                {
                    capture.SetCaptureProperty(CapProp.Contrast, value);
                }
            }
        }
        public int Sharpness
        {
            get
            {
                if (capture != null)
                {
                    return Math.Max(0, Math.Min(100, (int)capture.GetCaptureProperty(CapProp.Sharpness)));
                }
                return 0;
            }
            set
            {
                if (capture != null)
                {
                    capture.SetCaptureProperty(CapProp.Sharpness, value);
                }
            }
        }

        public string SourcePath { get; set; }
        public decimal FrameRate
        {
            get
            {
                if (capture != null)
                {
                    // Returns whatever rate the driver reports, which may be 0; the setter is a
                    // request the device can ignore.
                    return (decimal)capture.GetCaptureProperty(CapProp.Fps);
                }
                return decimal.Zero;
            }
            set
            {
                if (capture != null)
                {
                    capture.SetCaptureProperty(CapProp.Fps, (double)value);
                }
            }
        }

        /// <summary>
        /// Read only by Init, so changing it has no effect until Init runs again.
        /// </summary>
        public int CameraIndex { get; set; } = 0;
        public int FramesCount { get; private set; } = 0;

        /// <summary>
        /// Null before Init, after a failed Init and after Dispose; each member checks for null
        /// before using it.
        /// </summary>
        private VideoCapture capture { get; set; } = null;

        public void Dispose()
        {
            lock (lockObject)
            {
                // Because this runs under the lock, a frame request in progress finishes first,
                // and any later one finds a null capture and returns null.
                capture?.Dispose();
                capture = null;

                image?.Dispose();
                image = null;

                smallImage?.Dispose();
                smallImage = null;
            }
        }

        /// <summary>
        /// Asks for 10000x10000 so the driver falls back to its largest supported size, then reads
        /// back the size it really chose.
        /// </summary>
        private void SetMaximumResolution()
        {
            try
            {
                int maxWidth = 0;
                int maxHeight = 0;


                // The current size is read first so it can be put back if the large request fails.
                int originWidth = (int)capture.GetCaptureProperty(CapProp.FrameWidth);
                int originHeight = (int)capture.GetCaptureProperty(CapProp.FrameHeight);

                DebugLogHelper.LogDebug($"Current Res: {originWidth}X{originHeight}");

                capture.SetCaptureProperty(CapProp.FrameWidth, 10000);
                capture.SetCaptureProperty(CapProp.FrameHeight, 10000);

                maxWidth = (int)capture.GetCaptureProperty(CapProp.FrameWidth);
                maxHeight = (int)capture.GetCaptureProperty(CapProp.FrameHeight);

                DebugLogHelper.LogDebug($"Max Res: {maxWidth}X{maxHeight}");

                // A zero read-back means the driver rejected the request, so the original size is
                // restored.
                if (maxWidth == 0 || maxHeight == 0)
                {
                    capture.SetCaptureProperty(CapProp.FrameWidth, originWidth);
                    capture.SetCaptureProperty(CapProp.FrameHeight, originHeight);
                }
                else
                {
                    // The read-back size is set again explicitly, e.g. a read-back of 1920 by 1080
                    // is requested as 1920 by 1080.
                    capture.SetCaptureProperty(CapProp.FrameWidth, maxWidth);
                    capture.SetCaptureProperty(CapProp.FrameHeight, maxHeight);
                }
            }
            catch (Exception ex)
            {
                DebugLogHelper.LogException(ex);
            }
        }

        /// <summary>
        /// Returns true once the VideoCapture is constructed, even if no device opened at that
        /// index.
        /// </summary>
        public bool Init()
        {
            try
            {
                capture = new VideoCapture(CameraIndex);
                // SetMaximumResolution catches and logs its own exceptions, so a failure to change
                // resolution never makes Init return false.
                SetMaximumResolution();
                
                return true;
            }
            catch (Exception)
            {
                capture = null;
            }
            return false;
        }
        public bool Capture(string filePath, Action<string> finishCapture)
        {
            if (capture != null)
            {
                // Goes through the Image getter, so a new frame is read and FramesCount advances;
                // the clone is disposed once it has been saved.
                using (IImage img = Image)
                {
                    if (img != null)
                    {
                        // No exception is caught here, so a failure in SystemImage or Save reaches
                        // the caller and the callback is not invoked.
                        using (System.Drawing.Image bmp = img.SystemImage)
                        {
                            bmp.Save(filePath);
                        }

                        // The callback runs only after the file has been written, and it receives
                        // the same path that was passed in.
                        finishCapture?.Invoke(filePath);
                        
                        return true;
                    }
                }
            }

            // Reached when there is no capture or no frame could be produced; nothing is written
            // and the callback is not invoked.
            return false;
        }
    }
}
