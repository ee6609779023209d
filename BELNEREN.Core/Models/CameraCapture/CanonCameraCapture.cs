using CameraControl.Devices;
using CameraControl.Devices.Classes;
using System;
using System.Drawing;
using System.IO;
using System.Threading;

namespace BELNEREN.Core.Models.CameraCapture
{
    using BELNEREN.Core.Extensions;
    using BELNEREN.Core.Helpers;
    using BELNEREN.Core.Interfaces;
    using BELNEREN.Core.Managers;

    /// <summary>
    /// Tethered still-camera back end. Live view is polled from the device, and a capture runs
    /// asynchronously: Capture starts the shot, and the device's PhotoCaptured event later
    /// transfers the file and invokes the stored callback.
    /// </summary>
    internal class CanonCameraCapture : ICameraCapture
    {
        #region Fields
        private readonly object lockObject = new object();
        private ICameraDevice capture = null;
        private string lastCaptureFilePath = null;
        private Action<string> lastFinishCaptureAction = null;
        /// <summary>
        /// Readonly and never read in this class.
        /// </summary>
        private readonly DateTime reSendCommandLastDate = DateTime.Now;
        /// <summary>
        /// Gates live-view polling in Image. It is cleared while a capture is in flight and set
        /// again when the capture completes or times out.
        /// </summary>
        private bool isLive = false;
        /// <summary>
        /// Start time of the pending capture. It is null when no capture is pending and is used to
        /// detect a capture that never completes.
        /// </summary>
        private DateTime? lastStartCaptureTime;
        private IImage image = null;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the bit size.
        /// </summary>
        /// <value>
        /// The bit size.
        /// </value>
        public int BitSize => 32;

        /// <summary>
        /// The camera index
        /// </summary>
        public int CameraIndex { get; set; }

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
                return false;
            }
            set
            {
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
                return false;
            }
            set
            {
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
                lock (lockObject)
                {
                    if (image != null)
                    {
                        return image.Height;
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
        public bool IsOpened => (capture != null);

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
                checkIsBusyForLongTime();
                if (capture == null)
                {
                    return true;
                }
                // A device whose serial number differs from the requested one is reported as busy,
                // so frames are not read from the wrong camera. This throws if CameraSerialNumber
                // is null.
                if (capture.SerialNumber.ToLower() != CameraSerialNumber.ToLower())
                {
                    return true;
                }
                return capture.IsBusy;
            }
        }

        /// <summary>
        /// Recovery for a lost capture event: after 20 seconds with no completion, live view
        /// resumes and one pending task is released, so CaptureTasks cannot keep Image from polling
        /// for ever.
        /// </summary>
        private void checkIsBusyForLongTime()
        {
            if (!lastStartCaptureTime.HasValue)
            {
                return;
            }
            double stotal = (DateTime.Now - lastStartCaptureTime.Value).TotalSeconds;
            if (stotal >= 20)
            {
                // long busy
                if (!isLive)
                {
                    isLive = true;
                    // A decrement below zero is undone, so the shared counter never stays below zero if
                    // both the timeout and the completion event release the same task.
                    if (Interlocked.Decrement(ref CaptureTasks) < 0)
                    {
                        Interlocked.Increment(ref CaptureTasks);
                    }

                    lastStartCaptureTime = null;
                }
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
                // Live frames are fetched only while no capture is pending in any instance,
                // because CaptureTasks is static and shared by every Canon camera.
                if (!IsBusy && isLive && CaptureTasks == 0)
                {
                    try
                    {
                        lock (lockObject)
                        {
                            LiveViewData liveview = capture?.GetLiveViewImage();

                            
                            if (liveview != null && liveview.ImageData != null)
                            {
                                using (MemoryStream ms = new MemoryStream(liveview.ImageData, 0,
                                    liveview.ImageData.Length))
                                {
                                    using (Bitmap tempImage = new Bitmap(ms))
                                    {
                                        // The decoded frame is copied into the reused image buffer
                                        // instead of replacing it. The meaning of the 3 argument
                                        // is defined by CopyFromBitmapTo.
                                        tempImage.CopyFromBitmapTo(3, ref image);
                                    }
                                }
                            }
                        }
                        // This also counts calls where the device returned no frame data, since
                        // the increment sits outside the null check.
                        FramesCount++;
                    }
                    catch { }
                }
           

                // Returns a copy of the shared buffer, and only while the device reports it is
                // connected; otherwise it returns null even if a stale frame exists.
                if (DataFormat.GetBoolean(capture?.IsConnected))
                {
                    lock (lockObject)
                    {
                        return image?.Clone();
                    }
                }
                return null;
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
                // Image returns a copy, so this using disposes only that copy.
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
                lock (lockObject)
                {
                    if (image != null)
                    {
                        return image.Width;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the brightness.
        /// </summary>
        /// <value>
        /// The brightness.
        /// </value>
        public int Brightness { get; set; }

        /// <summary>
        /// Gets or sets the contrast.
        /// </summary>
        /// <value>
        /// The contrast.
        /// </value>
        public int Contrast { get; set; }

        /// <summary>
        /// Gets or sets the sharpness.
        /// </summary>
        /// <value>
        /// The sharpness.
        /// </value>
        public int Sharpness { get; set; }

        /// <summary>
        /// Gets or sets the source path.
        /// </summary>
        /// <value>
        /// The source path.
        /// </value>
        public string SourcePath { get; set; }
        /// <summary>
        /// Gets or sets the frame rate.
        /// </summary>
        /// <value>
        /// The frame rate.
        /// </value>
        public decimal FrameRate { get; set; }
        #endregion



        #region Methods
        /// <summary>
        /// Disposes the camera.
        /// </summary>
        public void Dispose()
        {
            // Cleared before taking the lock so polling in Image stops as soon as possible.
            isLive = false;
            lock (lockObject)
            {
                if (capture != null)
                {
                    capture.PhotoCaptured -= Capture_PhotoCaptured;
                    capture.CameraDisconnected -= Capture_CameraDisconnected;
                }

                capture = null;


                image?.Dispose();
                image = null;
            }
        }


        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            try
            {
                capture = CanonDevicesManager.GetCamera(CameraIndex, CameraModel, CameraSerialNumber);
                if (capture != null)
                {
                    DebugLogHelper.LogDebug("Init Camera: " + capture.DeviceName);
                    
                    // Create event handlers to take care of the asynchronous photo capture events
                    capture.PhotoCaptured += Capture_PhotoCaptured;
                    capture.CameraDisconnected += Capture_CameraDisconnected;
                    // Live view is started on its own thread because startLiveView can retry for
                    // up to 35 × 100 ms, and Init should not block for that long.
                    new Thread(startLiveView).Start();
                    return true;
                }

                DebugLogHelper.LogError("Camera [" + CameraModel + "-" + CameraSerialNumber + "] not initlized.");

            }
            catch { }

            return false;
        }

        private void Capture_CameraDisconnected(object sender, DisconnectCameraEventArgs eventArgs)
        {
            if (capture!=null)
            {
                lock (lockObject)
                {
                    capture.IsBusy = true;
                }
            }
        }

        private void Capture_PhotoCaptured(object sender,
            PhotoCapturedEventArgs e)
        {
            // The file transfer is moved off the library's event thread so the event handler
            // returns at once.
            new Thread(capturePhoto).Start(e);
        }


        private void capturePhoto(object o)
        {

            PhotoCapturedEventArgs eventArgs = o as PhotoCapturedEventArgs;
            try
            {
                if (eventArgs != null &&
                    capture != null &&
                    !string.IsNullOrEmpty(lastCaptureFilePath) &&
                    lastFinishCaptureAction != null)
                {
                    string dir = Path.GetDirectoryName(lastCaptureFilePath);
                    string name = Path.GetFileNameWithoutExtension(lastCaptureFilePath);
                    // The extension comes from the camera's file, and the folder and base name
                    // from the requested path. For example, a request for C:\out\shot.jpg with a
                    // camera file IMG_1.CR2 gives C:\out\shot.CR2.
                    string ext = Path.GetExtension(eventArgs.FileName);
                    string targetFilename = Path.Combine(dir, name + ext);

                    // The transfer runs inside a no-GC region of 5 MB. If the transfer throws,
                    // the catch below ends the region.
                    SuspendGarbageCollection();
                    eventArgs.CameraDevice.TransferFile(eventArgs.Handle, targetFilename);
                    ResumeGarbageCollection();

                    lastFinishCaptureAction?.Invoke(targetFilename);

                    // The pending request is cleared only after the callback, so a second
                    // PhotoCaptured event with no new Capture call is ignored by the guard above.
                    lastCaptureFilePath = null;
                    lastFinishCaptureAction = null;

                }
            }
            catch (Exception exc)
            {
                ResumeGarbageCollection();
                DebugLogHelper.LogException(exc);
            }
            finally
            {
                // Runs even when the guard skipped the transfer. Every PhotoCaptured event resumes
                // live view and releases one pending task. The device is the event's, as capture is
                // null once this instance has been disposed.
                if (eventArgs?.CameraDevice != null)
                {
                    eventArgs.CameraDevice.IsBusy = false;
                }
                isLive = true;
                if (Interlocked.Decrement(ref CaptureTasks) < 0)
                {
                    Interlocked.Increment(ref CaptureTasks);
                }

                lastStartCaptureTime = null;
            }
        }
        

        /// <summary>
        /// Suspends the garbage collection.
        /// </summary>
        private void SuspendGarbageCollection()
        {
            try
            {
                int oneMB = 1024 * 1024;
                DebugLogHelper.LogDebug(GC.TryStartNoGCRegion(5 * oneMB) ? "GC suspended" : "Unable to suspend GC");
            }
            catch (Exception exc)
            {
                DebugLogHelper.LogException(exc);
            }
        }

        /// <summary>
        /// Resumes the garbage collection.
        /// </summary>
        private void ResumeGarbageCollection()
        {
            try
            {
                GC.EndNoGCRegion();
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Starts the live view.
        /// </summary>
        private void startLiveView()
        {
            if (capture == null) return;
            int repeat = 0;
            bool shouldRepeat;
            do
            {
                shouldRepeat = false;
                try
                {
                    capture.StartLiveView();
                    isLive = true;
                }
                catch (DeviceException exc)
                {
                    // These two device error codes are treated as transient and retried every 100
                    // ms, up to 35 attempts (about 3.5 s). Any other error is logged once, with no
                    // retry.
                    if (exc.ErrorCode == 0x0000_2019 || exc.ErrorCode == 0x8007_00AA)
                    {
                        Thread.Sleep(100);
                        shouldRepeat = true;
                        repeat++;
                    }
                    else
                    {
                        DebugLogHelper.LogException(exc);
                    }
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                }
            }
            while (shouldRepeat && repeat < 35);
        }

        /// <summary>
        /// Stops the live view.
        /// </summary>
        private void stopLiveView()
        {
            if (capture == null) return;
            int repeat = 0;
            bool shouldRepeat;
            do
            {
                shouldRepeat = false;
                try
                {
                    capture.StopLiveView();
                    isLive = false;
                }
                catch (DeviceException exc)
                {
                    if (exc.ErrorCode == 0x0000_2019 || exc.ErrorCode == 0x8007_00AA)
                    {
                        Thread.Sleep(100);
                        shouldRepeat = true;
                        repeat++;
                    }
                    else
                    {
                        DebugLogHelper.LogException(exc);
                    }
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                }
            }
            while (shouldRepeat && repeat < 35);
        }

        /// <summary>
        /// Captures the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="finishCapture">The finish capture.</param>
        /// <returns></returns>
        public bool Capture(string filePath, Action<string> finishCapture)
        {
            checkIsBusyForLongTime();
            if (capture != null && !lastStartCaptureTime.HasValue)
            {
                try
                {
                    // The target path and callback are stored per instance, so a second Capture
                    // is refused while the first is pending (until its photo, failure or timeout).
                    lastCaptureFilePath = filePath;
                    lastFinishCaptureAction = finishCapture;
                    isLive = false;
                    // Increments the static counter shared by all Canon instances. This pauses
                    // live-view polling everywhere until a completion or a timeout decrements it.
                    Interlocked.Increment(ref CaptureTasks);
                    lastStartCaptureTime = DateTime.Now;
                    // The shot is triggered on a worker thread and the method returns true at
                    // once. True means the request was queued, not that a photo was taken.
                    new Thread(startCapture).Start();
                    return true;
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                }
            }


            return false;
        }

        /// <summary>
        /// Starts the capture.
        /// </summary>
        private void startCapture()
        {
            if (capture == null) return;
            int repeat = 0;
            bool shouldRepeat;
            do
            {
                shouldRepeat = false;
                try
                {
                    capture.CapturePhoto();
                    return;
                }
                catch (DeviceException exc)
                {
                    if (exc.ErrorCode == 0x0000_2019 || exc.ErrorCode == 0x8007_00AA)
                    {
                        Thread.Sleep(100);
                        shouldRepeat = true;
                        repeat++;
                    }
                    else
                    {
                        DebugLogHelper.LogException(exc);
                    }
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                }
            }
            while (shouldRepeat && repeat < 35);
            // The shot was refused or the retries ran out, so no photo event follows: live view
            // resumes and the pending task is released.
            isLive = true;
            if (Interlocked.Decrement(ref CaptureTasks) < 0)
            {
                Interlocked.Increment(ref CaptureTasks);
            }

            lastStartCaptureTime = null;
        }

        private void Focus()
        {
            if (capture == null) return;
            int repeat = 0;
            bool shouldRepeat;
            do
            {
                shouldRepeat = false;
                try
                {
                    capture.Focus(FocusDirection.Near, FocusAmount.SmallStep);
                }
                catch (DeviceException exc)
                {
                    if (exc.ErrorCode == 0x0000_2019 || exc.ErrorCode == 0x8007_00AA)
                    {
                        Thread.Sleep(100);
                        shouldRepeat = true;
                        repeat++;
                    }
                    else
                    {
                        DebugLogHelper.LogException(exc);
                    }
                }
                catch (Exception exc)
                {
                    DebugLogHelper.LogException(exc);
                }
            }
            while (shouldRepeat && repeat < 35);
        }


        #endregion

        public uint TransferProgress { get; private set; } = 0;
        /// <summary>
        /// Static and shared across instances, so it is changed only through Interlocked.
        /// </summary>
        public static volatile int CaptureTasks = 0;
        public int FramesCount { get; private set; } = 0;
    }
}
