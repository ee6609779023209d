/*
 * Plays a video source, opened by Emgu CV's VideoCapture from SourcePath, as if it were a camera.
 * Each unpaused read of Image or SmallImage bumps its own counter and queries a new frame only
 * when the counter is a multiple of FrameRate; other reads hand back a copy of the last frame.
 * Frames are converted to 16-bit BGR into a kept buffer, and reaching the end rewinds to frame 0.
 * Reads, seeks and Dispose share lockObject. VirtualCameraCaptureController takes the instance
 * held inside a CameraCapture, keeps it in a static property shared by all controllers, and
 * re-raises its events with the frame index and paused state.
 */
using System;
using System.Threading.Tasks;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Extensions;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Core.Models.CameraCapture
{
    internal class VirtualCameraCapture : ICameraCapture, IDisposable
    {
        #region [ Events ] 

        public event EventHandler FrameIndexChanged;
        public event EventHandler StateChanged;

        /// <summary>
        /// Raises the event on a thread-pool task with a null sender and null arguments, so the
        /// frame getters, which call this while holding lockObject, do not wait for handlers; no
        /// task starts when nobody listens.
        /// </summary>
        private async void OnFrameIndexChanged()
        {
            if (FrameIndexChanged == null)
                return;
            await Task.Run(() =>
            {
                FrameIndexChanged?.Invoke(null, null);
            });
        }
        private async void OnStateChanged()
        {
            if (StateChanged == null)
                return;
            await Task.Run(() =>
            {
                StateChanged?.Invoke(null, null);
            });
        }

        #endregion

        #region [ Properties ] 

        public string SourcePath { get; set; }

        /// <summary>
        /// Works as a step divisor rather than a rate: it never drops below 1, and the getters
        /// truncate it with (int), so 2.7 acts as 2 and every second read queries a new frame.
        /// </summary>
        private decimal fr = decimal.One;
        public decimal FrameRate
        {
            get
            {
                return fr;
            }
            set
            {
                fr = Math.Max(decimal.One, value);
            }
        }
        
        /// <summary>
        /// Counts unpaused reads of Image, not frames in the video; VideoFramesCount gives the
        /// video's frame total.
        /// </summary>
        public int FramesCount { get; private set; }
        public int SmallFramesCount { get; private set; }
        public string CameraSerialNumber { get; set; }
        public string CameraModel { get; set; }
        public int CameraIndex { get; set; } = 0;

        public int BitSize => 32;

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
        /// True only while a capture exists but is not opened.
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

        public bool IsPaused { get; private set; } = false;

        private IImage image = null;
        public IImage Image
        {
            get
            {
                lock (lockObject)
                {
                    if (!IsPaused)
                    {
                        // With FrameRate 3, reads at counts 0, 3 and 6 query a frame and the reads
                        // between them return copies of the previous one.
                        if (FramesCount % (int)FrameRate == 0)
                        {
                            using (Mat mat = capture?.QueryFrame())
                            {
                                OnFrameIndexChanged();

                                // An empty frame or a closed capture seeks back to frame 0, so
                                // playback loops, and the read that hits the end returns the
                                // previous frame. SetCurrentFrameIndex takes lockObject again,
                                // which the Monitor lock already held here allows.
                                if (!(mat != null && !mat.IsEmpty) || (capture != null && !capture.IsOpened))
                                    SetCurrentFrameIndex(0);

                                using (Image<Bgr, ushort> img = mat?.ToImage<Bgr, ushort>(false))
                                {
                                    if (img != null)
                                    {
                                        // Copies the 3-channel pixels with a maximum value chosen
                                        // by the source depth; image is passed by ref so the
                                        // extension can create or replace the buffer.
                                        img.Bytes.CopyFromBytesTo(img.Width, img.Height, 3, calcMaxPixelValue(mat.Depth), ref image);
                                    }
                                }
                            }
                        }
                        FramesCount++;
                    }

                    // Returns a clone, so the caller owns and disposes it while the buffer stays
                    // for the next read; null until a frame has been copied. While paused, the
                    // counter does not move and the last frame is returned again.
                    return image?.Clone();
                }
            }
        }

        /// <summary>
        /// Depths of 16 bits or more all map to 65535, and everything else maps to 255.
        /// </summary>
        private double calcMaxPixelValue(DepthType depth)
        {
            switch (depth)
            {
                case DepthType.Default:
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
                    if (!IsPaused)
                    {
                        // Same stepping as Image but with its own counter and buffer, so reading
                        // one does not change when the other queries a frame.
                        if (SmallFramesCount % (int)FrameRate == 0)
                        {
                            using (Mat mat = capture?.QuerySmallFrame())
                            {
                                OnFrameIndexChanged();

                                if (!(mat != null && !mat.IsEmpty) || (capture != null && !capture.IsOpened))
                                    SetCurrentFrameIndex(0);

                                using (Image<Bgr, ushort> img = mat?.ToImage<Bgr, ushort>(false))
                                {
                                    if (img != null)
                                    {
                                        img.Bytes.CopyFromBytesTo(img.Width, img.Height, 3, calcMaxPixelValue(mat.Depth), ref smallImage);
                                    }
                                }
                            }
                        }
                        SmallFramesCount++;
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

        private readonly object lockObject = new object();
        public int Brightness
        {
            get
            {
                if (capture != null)
                {
                    // Reads are clamped to 0 to 100, so a device value of 128 reads as 100; the
                    // setter passes its value through unclamped.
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

        /// <summary>
        /// Null until Init succeeds and after Dispose; the members check for null and fall back to
        /// 0, false or no action.
        /// </summary>
        private VideoCapture capture { get; set; } = null;

        #endregion
        /// <summary>
        /// Reading Image here counts as a frame read, so it may advance playback. The frame is
        /// saved through System.Drawing and the callback gets the path after saving; false means
        /// there is no capture or no frame yet.
        /// </summary>
        public bool Capture(string filePath, Action<string> finishCapture)
        {
            if (capture != null)
            {
                using (IImage img = Image)
                {
                    if (img != null)
                    {
                        using (System.Drawing.Image bmp = img.SystemImage)
                        {
                            bmp.Save(filePath);
                        }

                        finishCapture?.Invoke(filePath);
                        
                        return true;
                    }
                }
            }

            return false;
        }

        public void Dispose()
        {
            // Runs under lockObject, so a frame read in progress finishes before the capture and
            // buffers are released.
            lock (lockObject)
            {
                capture?.Dispose();
                capture = null;

                image?.Dispose();
                image = null;

                smallImage?.Dispose();
                smallImage = null;
            }
        }
        /// <summary>
        /// Only an exception from the VideoCapture constructor gives false, leaving capture null.
        /// </summary>
        public bool Init()
        {
            try
            {
                capture = new VideoCapture(SourcePath);
                return true;
            }
            catch (Exception)
            {
                capture = null;
            }
            return false;
        }

        /// <summary>
        /// Frame total as reported by the source; 0 when the capture is not opened or when the
        /// query throws.
        /// </summary>
        public int VideoFramesCount()
        {
            try
            {
                if (capture != null && capture.IsOpened)
                    return (int)capture.GetCaptureProperty(CapProp.FrameCount);
            }
            catch
            {

            }
            return 0;
        }
        /// <summary>
        /// Seeks via PosFrames, the index of the next frame to decode; errors are ignored.
        /// </summary>
        public void SetCurrentFrameIndex(int idx)
        {
            try
            {
                lock (lockObject)
                {
                    if (capture != null && capture.IsOpened)
                        capture.SetCaptureProperty(CapProp.PosFrames, idx);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Returns 0 when the capture is not opened or on error, which cannot be told apart from
        /// being at the first frame.
        /// </summary>
        public int GetCurrentFrameIndex()
        {
            try
            {
                lock (lockObject)
                {
                    if (capture != null && capture.IsOpened)
                        return (int)capture.GetCaptureProperty(CapProp.PosFrames);
                }
            }
            catch
            {

            }
            return 0;
        }

        /// <summary>
        /// Stops both frame getters from stepping and counting until Resum, and raises StateChanged
        /// asynchronously.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
            OnStateChanged();
        }

        public void Resum()
        {
            IsPaused = false;
            OnStateChanged();
        }
    }

    public class VirtualCameraCaptureController : IDisposable
    {
        /// <summary>
        /// Static, so every controller shares one instance: a newer controller replaces it, and
        /// disposing any controller clears it for all.
        /// </summary>
        private static VirtualCameraCapture Video { get; set; } = null; 

        public event EventHandler<int> FrameIndexChanged;
        public event EventHandler<bool> StateChanged;

        public bool IsRunning => Video != null;
        public int TotalFrames { get; set; } = 0;

        /// <summary>
        /// Hooks up only when the capture wraps a VirtualCameraCapture; TotalFrames is read once
        /// here and not refreshed.
        /// </summary>
        public VirtualCameraCaptureController(ICameraCapture capture)
        {
            if (capture is CameraCapture)
            {
                if ((capture as CameraCapture)?.InternalInstance is VirtualCameraCapture v)
                {
                    Video = v;
                    TotalFrames = Video.VideoFramesCount();
                    Video.FrameIndexChanged += Video_FrameIndexChanged;
                    Video.StateChanged += Video_StateChanged;
                }
            }
        }

        private void Video_StateChanged(object sender, EventArgs e)
        {
            // Re-raised with the controller as sender; since the source raises its events on
            // thread-pool tasks, these handlers run there too.
            StateChanged?.Invoke(this, IsPaused);
        }

        private void Video_FrameIndexChanged(object sender, EventArgs e)
        {
            FrameIndexChanged?.Invoke(this, CurrenFrameIndex);
        }

        public int CurrenFrameIndex
        {
            get
            {
                return Video?.GetCurrentFrameIndex() ?? 0;
            }
            set
            {
                // Out-of-range values are ignored: with TotalFrames 100, 99 seeks but 100 or -1 do
                // nothing, and with TotalFrames 0 no value seeks.
                if (Video != null && value >= 0 && value < TotalFrames)
                    Video.SetCurrentFrameIndex(value);
            }
        }

        public bool IsPaused
        {
            get
            {
                return Video?.IsPaused ?? false;
            }
        }

        public void Pause()
        {
            if (Video != null)
                Video.Pause();
        }

        public void Resum()
        {
            if (Video != null)
                Video.Resum();
        }

        /// <summary>
        /// Unhooks the event handlers and clears the shared Video but does not dispose the
        /// VirtualCameraCapture itself.
        /// </summary>
        public void Dispose()
        {
            if (Video == null)
                return;

            Video.FrameIndexChanged -= Video_FrameIndexChanged;
            Video.StateChanged -= Video_StateChanged;
            Video = null;
        }
    }
}
