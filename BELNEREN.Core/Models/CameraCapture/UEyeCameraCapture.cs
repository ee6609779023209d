using BELNEREN.Core.Extensions;
using System;
using System.Drawing;
using System.Linq;
using uEye.Defines;
using uEye.Types;
using IO = uEye.Defines.IO;

namespace BELNEREN.Core.Models.CameraCapture
{
    using BELNEREN.Core.Covertors;
    using BELNEREN.Core.Helpers;
    using BELNEREN.Core.Interfaces;
    using BELNEREN.Core.Models.Image;

    internal partial class UEyeCameraCapture : ICameraCapture
    {
        #region Fields
        /// <summary>
        /// Number of image buffers allocated for the camera's capture sequence.
        /// </summary>
        private const int MAX_MEMORY = 1;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the bit size.
        /// </summary>
        /// <value>
        /// The bit size.
        /// </value>
        public int BitSize
        {
            get
            {
                if (capture != null)
                {
                    // The bit depth comes from the current pixel format; 24 is used when no camera
                    // is open.
                    capture.PixelFormat.GetBitsPerPixel(out int value);
                    return value;
                }
                return 24;
            }
        }

        /// <summary>
        /// The camera serial number
        /// </summary>
        public string CameraSerialNumber { get; set; }

        /// <summary>
        /// The camera model
        /// </summary>
        public string CameraModel { get; set; }

        /// <summary>
        /// Gets a <see cref="T:System.Boolean"></see> value indicating whether this instance is flip horizontal.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is flip horizontal; otherwise, <c>false</c>.
        /// </value>
        public bool FlipHorizontal
        {
            get
            {
                if (capture != null)
                {
                    capture.RopEffect.Get(out RopEffectMode current);
                    return (current & RopEffectMode.LeftRight) == RopEffectMode.LeftRight;
                }
                return false;
            }
            set
            {
                if (capture != null)
                {
                    // Each mirror axis is set on its own through its own flag, so changing one
                    // axis leaves the other as it was.
                    capture.RopEffect.Set(RopEffectMode.LeftRight, value);
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Boolean"></see> value indicating whether this instance is flip vertical.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is flip vertical; otherwise, <c>false</c>.
        /// </value>
        public bool FlipVertical
        {
            get
            {
                if (capture != null)
                {
                    capture.RopEffect.Get(out RopEffectMode current);
                    return (current & RopEffectMode.UpDown) == RopEffectMode.UpDown;
                }
                return false;
            }
            set
            {
                if (capture != null)
                {
                    capture.RopEffect.Set(RopEffectMode.UpDown, value);
                }
            }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Int32"></see> value indicating the image height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public int Height
        {
            get
            {
                if (capture != null)
                {
                    Status result = capture.Size.AOI.Get(out Rectangle buffer);
                    if (result == Status.Success)
                    {
                        return buffer.Height;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Boolean"></see> value indicating whether this instance is opened.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is opened; otherwise, <c>false</c>.
        /// </value>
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
        /// Gets a <see cref="T:System.Boolean"></see> value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get
            {
                if (capture != null)
                {
                    // Busy means the camera object exists but is no longer open; with no camera at
                    // all this reports not busy.
                    return !capture.IsOpened;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public IImage Image
        {
            get
            {
                try
                {
                    lock (lockObject)
                    {
                        // Asks the frame event to copy the next frame. Frames arriving when no one
                        // has read Image are skipped, so copying costs nothing while nobody is
                        // reading.
                        queyImage = true;
                        // Returns a clone under the lock, so the caller owns and disposes it while
                        // the event handler keeps writing the shared buffer.
                        return image?.Clone();
                    }
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                    return null;
                }
            }
        }
        /// <summary>
        /// Gets the small sizse image.
        /// </summary>
        /// <value>
        /// The small sizse image.
        /// </value>
        public IImage SmallImage
        {
            get
            {
                using (IImage input = Image)
                {
                    return input?.Resize(0.25);
                }
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public int Width
        {
            get
            {
                if (capture != null)
                {
                    Status result = capture.Size.AOI.Get(out Rectangle buffer);
                    if (result == Status.Success)
                    {
                        return buffer.Width;
                    }
                }
                return 0;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Disposes the camera.
        /// </summary>
        public void Dispose()
        {
            if (capture != null)
            {
                capture.EventFrame -= Capture_EventFrame;
            }

            // The LED is switched off before Exit, while the device handle is still valid.
            capture?.IO?.Led?.Set(uEye.Defines.IO.LedState.Off);

            capture?.Exit();
            lock (lockObject)
            {
                image?.Dispose();
                image = null;
            }
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        public int Brightness { get; set; }

        /// <summary>
        /// Gets or sets the contrast.
        /// </summary>
        public int Contrast { get; set; }

        /// <summary>
        /// Gets or sets the sharpness.
        /// </summary>
        public int Sharpness { get; set; }

        /// <summary>
        /// Gets or sets the source path.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets or sets the frame rate.
        /// </summary>
        public decimal FrameRate { get; set; }


        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            capture = new uEye.Camera();
            Status result = Status.Success;


            if (!CameraSerialNumber.IsEmpty())
            {
                // Initialize camera with specified serial number
                CameraInformation [] allCameras;
                uEye.Info.Camera.GetCameraList(out allCameras);
                // SingleOrDefault throws when two cameras share the serial number. When there is
                // no match, reading DeviceID from the default element throws before the null check
                // can run.
                long? deviceID = allCameras?.ToList()?.SingleOrDefault(x => x.SerialNumber == CameraSerialNumber).DeviceID;
                int? deviceIndex = (int?)deviceID;
                // Device ID 0 is rejected as well as a missing ID.
                if (deviceIndex == null || deviceIndex == 0)
                {
                    System.Windows.Forms.MessageBox.Show($"Camera initializing failed, camera serial number ({CameraSerialNumber}) ");
                    return false;
                }
                // The device ID is OR-ed with the UseDeviceID flag so Init treats the number as a
                // device ID, not as a camera index.
                result = capture.Init((int)deviceIndex | (int)DeviceEnumeration.UseDeviceID);
            }
            else
            {
                // Initialize camera with specified id number
                result = capture.Init(CameraIndex);
            }


            if (result != Status.Success)
            {
                System.Windows.Forms.MessageBox.Show($"Camera initializing failed, camera index ({CameraIndex}) " + result.ToString());
                capture = null;
                return false;
            }

            result = capture.Parameter.Load();
            // The loaded parameters are written to init.ini in the working directory, before the
            // load result is checked.
            capture.Parameter.Save("init.ini");
            if (result != Status.Success)
            {
                System.Windows.Forms.MessageBox.Show("Load parameters failed" + result.ToString());
                capture.Exit();
                capture = null;
                return false;
            }

            // Only reads the current pixel format; the camera is not switched to Mono8. The
            // initial value is replaced by the out parameter.
            ColorMode colorMode = uEye.Defines.ColorMode.Mono8;
            result = capture.PixelFormat.Get(out colorMode);
            if (result != Status.Success)
            {
                System.Windows.Forms.MessageBox.Show("Set PixelFormat to Mono8 failed" +
                                                     result.ToString());
                capture.Exit();
                capture = null;
                return false;
            }
            DebugLogHelper.LogDebug("Init Color Mode = " + colorMode.ToString());

            // Each allocated buffer joins the capture sequence; allocation must succeed before
            // acquisition starts.
            for (int i = 0; i < MAX_MEMORY; i++)
            {
                result = capture.Memory.Allocate(out int memId, false);
                if (result != Status.Success)
                {
                    System.Windows.Forms.MessageBox.Show("Allocate Memory failed " + result.ToString());
                    // On failure the camera is closed with Exit before it is dropped, which releases
                    // the device handle and the buffers allocated so far.
                    capture.Exit();
                    capture = null;
                    return false;
                }
                capture.Memory.Sequence.Add(memId);
            }

            result = capture.Acquisition.Capture();
            if (result != Status.Success)
            {
                System.Windows.Forms.MessageBox.Show("Start Live Video failed " + result.ToString());
                capture.Exit();
                capture = null;
                return false;
            }


            processing = false;
            // The event is hooked only after acquisition has started and processing is cleared, so
            // the first event sees a ready state.
            capture.EventFrame += Capture_EventFrame;

            capture?.IO?.Led?.Set(IO.LedState.LowToHighFlash);
            DebugLogHelper.LogDebug("IDS Live view started");


            return true;
        }

        private void Capture_EventFrame(object sender, EventArgs e)
        {
            // The request flag is cleared before processing, so a single read of Image yields at
            // most one copied frame.
            if (!queyImage)
            {
                return;
            }
            queyImage = false;

            // The processing flag drops frames that arrive while the previous one is still being
            // copied, instead of running copies at the same time.
            if (processing)
            {
                return;
            }

            processing = true;
            try
            {
                if (capture != null)
                {
                    capture.PixelFormat.Get(out ColorMode colorMode);
                    capture.Memory.GetLast(out int memId);
                    // The buffer is locked so the driver cannot overwrite it during the copy. If
                    // the copy throws, the catch skips Unlock, and the buffer stays locked.
                    capture.Memory.Lock(memId);
                    IntPtr intPtr = IntPtr.Zero;
                    capture.Memory.ToIntPtr(memId, out intPtr);

                    if (intPtr != IntPtr.Zero)
                    {
                        capture.Memory.Inquire(memId, out int x, out int y, out int bits, out int pitch);
                        if (x > 0 && y > 0)
                        {

                            lock (lockObject)
                            {
                                // The image is reallocated only when the frame size changes;
                                // otherwise the buffer is reused for every frame.
                                if (image == null || (image.Width != x) || (image.Height != y))
                                {
                                    double pixelValueMax = calcMaxPixelValue(colorMode);
                                    image?.Dispose();
                                    image = new CImage(x, y, pixelValueMax);
                                    image.SetZero();
                                    DebugLogHelper.LogDebug($"Init image pixel size  ={pixelValueMax}, image size = {image.Size}");
                                }

                                CopyDataToImage(intPtr, x, y, bits, pitch, colorMode);
                            }
                        }
                    }

                    capture.Memory.Unlock(memId);
                }

                FramesCount++;
            }
            catch (Exception exc)
            {
                DebugLogHelper.LogException(exc);
            }
            processing = false;
        }

        /// <summary>
        /// Returns the maximum sample value for a pixel format, used to size CImage. For example,
        /// 12-bit formats give 0xFFF (4095) and 10-bit formats give 0x3FF (1023). Unlisted formats
        /// default to 8-bit (255).
        /// </summary>
        private double calcMaxPixelValue(uEye.Defines.ColorMode colorMode)
        {
            switch (colorMode)
            {
                case ColorMode.BGR565Packed:
                    return 0x00_3f;
                case ColorMode.BGR5Packed:
                    return 0x00_1f;
                case ColorMode.Mono12:
                case ColorMode.SensorRaw12:
                case ColorMode.BGR12Unpacked:
                case ColorMode.BGRA12Unpacked:
                case ColorMode.RGB12Unpacked:
                case ColorMode.RGBA12Unpacked:
                    return 0x00_0f_ff;
                case ColorMode.BGR10Packed:
                case ColorMode.SensorRaw10:
                case ColorMode.Mono10:
                case ColorMode.BGR10Unpacked:
                case ColorMode.RGB10Packed:
                case ColorMode.RGB10Unpacked:
                    return 0x00_00_03_ff;
                case ColorMode.Mono16:
                case ColorMode.SensorRaw16:
                    return 0x00_ff_ff;
            }

            return 0x00_00_ff;
        }

        /// <summary>
        /// Captures the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="finishCapture">The finish capture.</param>
        /// <returns></returns>
        public bool Capture(string filePath, Action<string> finishCapture)
        {
            if (capture != null)
            {
                // Saves the most recent copied frame, not a newly triggered exposure, and calls
                // finishCapture on the calling thread before returning.
                using (IImage input = Image)
                {
                    // With no frame yet there is nothing to save, and false is returned.
                    if (input == null)
                        return false;
                    using (System.Drawing.Image img = input.SystemImage)
                    {
                        img.Save(filePath);
                    }
                }

                finishCapture?.Invoke(filePath);
                return true;
            }
            return false;
        }

        private uEye.Camera capture { get; set; } = null;

        #endregion
        private IImage image = null;
        private readonly object lockObject = new object();
        private bool queyImage = true;
        private bool processing = false;
        public int FramesCount { get; private set; } = 0;
        public int CameraIndex { get; set; } = 0;
    }

}
