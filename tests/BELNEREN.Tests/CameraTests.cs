using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Managers;
using BELNEREN.Core.Models.CameraCapture;
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;
using IImage = BELNEREN.Core.Interfaces.IImage;

namespace BELNEREN.Tests
{
    /// <summary>
    /// Cameras (CameraCapture over Virtual, Normal, uEye and Canon; VirtualCameraCaptureController) and video
    /// recording (VideoRecordHelper). The controller keeps its video in a static, so these run one at a time.
    /// </summary>
    [Collection("VirtualCamera")]
    public class CameraTests
    {
        /// <summary>
        /// Shared by every test and kept between runs; tests that check a written file delete it
        /// first.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "belneren-camera-tests");

        static CameraTests()
        {
            // VideoRecordHelper makes its writer and writes each frame on pool threads; with the other test classes
            // blocking pool threads at the same time those would start late and frames would be dropped.
            ThreadPool.SetMinThreads(64, 64);
        }

        /// <summary>A 10-frame MJPG video, 80x60: frame i has its left half at 40 + 20 i, its right half black.</summary>
        static string MakeVideo()
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, "source.avi");
            // The video is written only when it is absent, so a source.avi left from an earlier
            // run is reused as it is; deleting it forces a rewrite.
            if (!File.Exists(path))
            {
                // Disposing the writer at the end of the using block finishes the file before the
                // path is returned.
                using (var writer = new VideoWriter(path, VideoWriter.Fourcc('M', 'J', 'P', 'G'), 10, new Size(80, 60), true))
                {
                    for (int i = 0; i < 10; i++)
                    {
                        using (var frame = new Image<Bgr, byte>(80, 60))
                        {
                            // Thickness -1 fills the rectangle, and equal channels make it gray,
                            // so R is the frame's value: frame 0 gives 40, frame 5 gives 140 and
                            // frame 9 gives 220.
                            frame.Draw(new Rectangle(0, 0, 40, 60), new Bgr(40 + 20 * i, 40 + 20 * i, 40 + 20 * i), -1);
                            writer.Write(frame.Mat);
                        }
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Mean red of the left half: for a width of 80 this covers columns 0 to 39.
        /// </summary>
        static double Left(IImage frame) => frame.CloneRectangle(new Rectangle(0, 0, frame.Width / 2, frame.Height)).GetAverage().R;

        /// <summary>
        /// Mean red from column Width/2 on, Width/2 wide: columns 40 to 79 for a width of 80. For
        /// an odd width the last column is left out.
        /// </summary>
        static double Right(IImage frame) => frame.CloneRectangle(new Rectangle(frame.Width / 2, 0, frame.Width / 2, frame.Height)).GetAverage().R;

        /// <summary>
        /// Tries 50 times, 100 ms apart, so about five seconds. It gives null when no non-empty
        /// frame came, and the caller owns the frame it returns.
        /// </summary>
        static IImage WaitForFrame(ICameraCapture camera)
        {
            for (int i = 0; i < 50; i++)
            {
                var frame = camera.Image;
                if (frame != null && !frame.IsEmpty)
                {
                    return frame;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void VirtualCameraPlaysSeeksPausesAndFlipsAVideo()
        {
            using (var camera = new CameraCapture(CameraType.Virtual, 0, null, null, MakeVideo()))
            using (var controller = new VirtualCameraCaptureController(camera))
            {
                // Matches the ten frames MakeVideo writes.
                Assert.Equal(10, controller.TotalFrames);
                var frameRead = new ManualResetEventSlim();
                // Signals once the controller reports an index past the first frame, that is, once
                // reading moved the position on.
                controller.FrameIndexChanged += (s, index) => { if (index > 0) frameRead.Set(); };
                using (var first = camera.Image)
                {
                    Assert.Equal(new Size(80, 60), first.Size);
                    // Frame 0's left half is 40; the ±10 range absorbs MJPG compression error.
                    Assert.InRange(Left(first), 30, 50);
                }
                Assert.True(frameRead.Wait(2000));

                // Seeks so that the next read is frame 5, whose left half is 40 + 20·5 = 140.
                controller.CurrenFrameIndex = 5;
                using (var fifth = camera.Image)
                {
                    Assert.InRange(Left(fifth), 130, 150);
                }

                var paused = new ManualResetEventSlim();
                controller.StateChanged += (s, isPaused) => { if (isPaused) paused.Set(); };
                controller.Pause();
                Assert.True(paused.Wait(2000));
                // While paused, reading an image must leave the position where it is.
                int index = controller.CurrenFrameIndex;
                using (camera.Image) { }
                Assert.Equal(index, controller.CurrenFrameIndex);
                controller.Resum();

                // Frame rate 3: three requests read one new frame.
                camera.FrameRate = 3;
                for (int i = 0; i < 3; i++)
                {
                    using (camera.Image) { }
                }
                // Three reads at frame rate 3 advance the position by exactly one.
                Assert.Equal(index + 1, controller.CurrenFrameIndex);

                camera.FlipHorizontal = true;
                // Frame rate 1 makes this request read a new frame. Mirroring moves the lit half
                // to the right and the black half to the left, hence the margin of 50.
                camera.FrameRate = 1;
                using (var flipped = camera.Image)
                {
                    Assert.True(Right(flipped) > Left(flipped) + 50);
                }
            }
        }

        [Fact]
        public void VirtualCameraShowsAnImageFileAndCapturesAStill()
        {
            Directory.CreateDirectory(Dir);
            string source = Path.Combine(Dir, "still-source.png");
            using (var bitmap = new Bitmap(64, 48))
            using (var g = Graphics.FromImage(bitmap))
            {
                // A uniform colour, so both the average and any single pixel of the result can be
                // checked.
                g.Clear(Color.FromArgb(200, 100, 50));
                bitmap.Save(source, System.Drawing.Imaging.ImageFormat.Png);
            }

            string still = Path.Combine(Dir, "still.png");
            // Removes a still from an earlier run, so the file read below comes from this run.
            File.Delete(still);
            string saved = null;
            using (var camera = new CameraCapture(CameraType.Virtual, 0, null, null, source))
            {
                using (var frame = camera.Image)
                {
                    Assert.Equal(new Size(64, 48), frame.Size);
                    Assert.InRange(frame.GetAverage().R, 195, 205);
                }
                // The callback receives the path that was written; it is checked after the camera
                // is disposed.
                Assert.True(camera.Capture(still, path => saved = path));
            }
            Assert.Equal(still, saved);
            using (var bitmap = new Bitmap(still))
            {
                // PNG is lossless, so the saved pixel must equal the source colour exactly.
                Assert.Equal(Color.FromArgb(200, 100, 50).ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
            }
        }

        [Theory]
        [InlineData(CameraType.Virtual, "missing.avi")]
        [InlineData(CameraType.Normal, null)]
        public void MissingSourceOpensNothingAndGivesNoFrame(CameraType type, string source)
        {
            // missing.avi is never created. For the Normal type the source is null and device 0 is
            // opened, so that case expects a machine without a camera.
            using (var camera = new CameraCapture(type, 0, null, null, source == null ? null : Path.Combine(Dir, source)))
            using (var controller = new VirtualCameraCaptureController(camera))
            {
                Assert.False(camera.IsOpened);
                Assert.Null(camera.Image);
                // A controller over a camera that did not open reports no frames.
                Assert.Equal(0, controller.TotalFrames);
                Assert.False(camera.Capture(Path.Combine(Dir, "none.png"), null));
            }
        }

        [Fact]
        public void UEyeCameraDeliversFramesOfItsStandIn()
        {
            using (var camera = new CameraCapture(CameraType.UEye, 0, null, null, null))
            using (var frame = WaitForFrame(camera))
            {
                Assert.True(camera.IsOpened);
                Assert.NotNull(frame);
                Assert.Equal(new Size(camera.Width, camera.Height), frame.Size);
                Assert.True(frame.GetAverage().R > 0);
            }
        }

        [Fact]
        public void CanonCameraGivesLiveViewAndSavesAPhoto()
        {
            CanonDevicesManager.Start();
            try
            {
                // Exactly one Canon device is expected.
                var device = Assert.Single(CanonDevicesManager.GetCameras());
                using (var camera = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null))
                {
                    var frame = WaitForFrame(camera);
                    Assert.NotNull(frame);
                    Assert.True(frame.Width > 0 && frame.GetAverage().B > 0);

                    string saved = null;
                    var done = new ManualResetEventSlim();
                    Directory.CreateDirectory(Dir);
                    // The photo arrives later through the callback, so the test waits up to five
                    // seconds for it.
                    Assert.True(camera.Capture(Path.Combine(Dir, "photo.jpg"), path => { saved = path; done.Set(); }));
                    Assert.True(done.Wait(5000));
                    // The extension is the camera file's.
                    Assert.Equal(Path.Combine(Dir, "photo.JPG"), saved);
                    using (var photo = new Bitmap(saved))
                    {
                        // The saved photo is wider than the live view frame.
                        Assert.True(photo.Width > frame.Width);
                    }
                }
            }
            finally
            {
                CanonDevicesManager.Stop();
            }
        }

        [Fact]
        public void CanonCameraKeepsItsLiveImageAndMayBeDisposedInTheStillsCallback()
        {
            CanonDevicesManager.Start();
            try
            {
                var device = Assert.Single(CanonDevicesManager.GetCameras());
                var camera = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null);
                // This frame is not disposed, so that the check below can show that taking
                // SmallImage leaves it intact.
                var frame = WaitForFrame(camera);
                using (var small = camera.SmallImage)
                {
                    // The small image is a quarter of the live frame's width, with integer
                    // division.
                    Assert.Equal(frame.Width / 4, small.Width);
                }
                Assert.False(frame.IsEmpty);

                // The transfer thread ends the shot after the callback, on the disposed camera; live view goes on.
                var done = new ManualResetEventSlim();
                Directory.CreateDirectory(Dir);
                // The camera is not in a using block because the callback disposes it.
                Assert.True(camera.Capture(Path.Combine(Dir, "disposed.jpg"), path => { camera.Dispose(); done.Set(); }));
                Assert.True(done.Wait(5000));
                // A new camera on the same device must still get frames after the shot finished on
                // the disposed one.
                using (var next = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null))
                {
                    Assert.NotNull(WaitForFrame(next));
                }
            }
            finally
            {
                CanonDevicesManager.Stop();
            }
        }

        [Fact]
        public void CanonShotRejectedByAnUnpluggedCameraLeavesLiveViewRunning()
        {
            CanonDevicesManager.Start();
            try
            {
                var device = Assert.Single(CanonDevicesManager.GetCameras());
                using (var unplugged = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null))
                {
                    // Stopping the manager while the camera is open stands in for unplugging it.
                    CanonDevicesManager.Stop();
                    // Capture still returns true; the rejection by the device comes later, and the
                    // empty callback is not checked.
                    Assert.True(unplugged.Capture(Path.Combine(Dir, "rejected.jpg"), path => { }));
                    // Plugged in again: GetCameras starts the manager anew.
                    device = Assert.Single(CanonDevicesManager.GetCameras());
                    using (var camera = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null))
                    {
                        Assert.NotNull(WaitForFrame(camera));
                    }
                }
            }
            finally
            {
                CanonDevicesManager.Stop();
            }
        }

        [Fact]
        public void RecordedVideoReadsBackWithItsFrames()
        {
            string recorded = Path.Combine(Dir, "recorded.avi");
            File.Delete(recorded);
            using (var camera = new CameraCapture(CameraType.Virtual, 0, null, null, MakeVideo()))
            {
                // Frames are added only once the writer has created the file (up to five seconds),
                // plus 100 ms, so that none is dropped before the writer exists.
                VideoRecordHelper.Start(recorded, new Size(80, 60));
                for (int i = 0; i < 50 && !File.Exists(recorded); i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
                // Each request reads the next source frame, so six frames with a 300 ms gap
                // between them should all be written.
                for (int i = 0; i < 6; i++)
                {
                    using (var frame = camera.Image)
                    {
                        VideoRecordHelper.TryAddFrame(frame);
                        Thread.Sleep(300);
                    }
                }
                VideoRecordHelper.Stop();
                // Gives the pool thread time to finish the file before it is read back.
                Thread.Sleep(1000);
            }

            Assert.False(VideoRecordHelper.IsRecord);
            using (var back = new CameraCapture(CameraType.Virtual, 0, null, null, recorded))
            using (var controller = new VirtualCameraCaptureController(back))
            using (var frame = back.Image)
            {
                Assert.Equal(6, controller.TotalFrames);
                // The first recorded frame is source frame 0, whose left half is 40.
                Assert.InRange(Left(frame), 30, 50);
            }
        }

        [Fact]
        public void StopWhileAFrameIsWrittenKeepsTheFrame()
        {
            string recorded = Path.Combine(Dir, "stopped.avi");
            File.Delete(recorded);
            // A large black frame takes long enough to encode that the Stop 20 ms later comes
            // while it is still being written.
            using (IImage frame = new BELNEREN.Core.Models.Image.CImage(1920, 1080, 255))
            {
                frame.SetZero();
                VideoRecordHelper.Start(recorded, frame.Size);
                for (int i = 0; i < 50 && !File.Exists(recorded); i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(100);
                // Stop comes while the large frame is still being written.
                VideoRecordHelper.TryAddFrame(frame);
                Thread.Sleep(20);
                VideoRecordHelper.Stop();
                Thread.Sleep(1000);
            }

            using (var back = new CameraCapture(CameraType.Virtual, 0, null, null, recorded))
            using (var controller = new VirtualCameraCaptureController(back))
            {
                // The frame being written when Stop came must still be in the file.
                Assert.Equal(1, controller.TotalFrames);
            }
        }

        [Fact]
        public void UEyeCaptureBeforeTheFirstFrameGivesFalse()
        {
            // The stand-in's first frame is copied some milliseconds after Init returns.
            using (var camera = new CameraCapture(CameraType.UEye, 0, null, null, null))
            {
                // Capture follows construction at once, before any frame has arrived, so it
                // reports false.
                Assert.False(camera.Capture(Path.Combine(Dir, "ueye.png"), null));
            }
        }
    }
}
