using BELNEREN.Core.Enums;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Managers;
using BELNEREN.Core.Models.CameraCapture;
using System;
using System.IO;
using System.Threading;

namespace Camera.Example
{
    /// <summary>
    /// Opens a virtual camera on the video file given as argument (default sample.avi), grabs frames, pauses and
    /// seeks it, records some frames to a new video and reads that back, tries the first webcam, then opens the
    /// uEye and Canon stand-ins, takes a frame from each and a still from the Canon.
    /// </summary>
    static class Program
    {
        static IImage WaitForFrame(ICameraCapture camera)
        {
            for (int i = 0; i < 50; i++)
            {
                var img = camera.Image;
                if (img != null && !img.IsEmpty)
                {
                    return img;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>Plays, pauses and seeks a virtual camera over the video, and records ten of its frames.</summary>
        static void Virtual(string video, string output)
        {
            using (var camera = new CameraCapture(CameraType.Virtual, 0, null, null, video))
            using (var controller = new VirtualCameraCaptureController(camera))
            {
                Console.WriteLine($"Virtual: opened {camera.IsOpened}, {camera.Width}x{camera.Height}, {controller.TotalFrames} frames");
                if (!camera.IsOpened)
                {
                    Console.WriteLine("  no video to play: going on with the other cameras");
                    return;
                }
                controller.StateChanged += (s, paused) => Console.WriteLine($"  state changed: paused {paused}");
                for (int i = 0; i < 3; i++)
                {
                    using (var frame = camera.Image)
                    {
                        Console.WriteLine($"  frame {controller.CurrenFrameIndex}: {frame.Width}x{frame.Height}, brightness {frame.ImageBrightness():0.0}");
                    }
                }
                controller.Pause();
                using (camera.Image) { }
                Console.WriteLine($"  paused at {controller.CurrenFrameIndex}");
                controller.Resum();
                controller.CurrenFrameIndex = 20;
                using (camera.Image) { }
                Console.WriteLine($"  after seek to 20: at {controller.CurrenFrameIndex}");

                // Record ten frames to a new video (the writer is made in the background, and a frame that comes while
                // the previous one is still being written is dropped, so the frames are spaced out).
                string recorded = Path.Combine(output, "recorded.avi");
                VideoRecordHelper.Start(recorded, new System.Drawing.Size(camera.Width, camera.Height));
                Thread.Sleep(500);
                for (int i = 0; i < 10; i++)
                {
                    using (var frame = camera.Image)
                    {
                        // TryAddFrame writes in the background: the frame must live until it is written.
                        VideoRecordHelper.TryAddFrame(frame);
                        Thread.Sleep(150);
                    }
                }
                Thread.Sleep(300);
                VideoRecordHelper.Stop();
                Thread.Sleep(300);
                using (var back = new CameraCapture(CameraType.Virtual, 0, null, null, recorded))
                using (var backController = new VirtualCameraCaptureController(back))
                {
                    Console.WriteLine($"Recorded {recorded}: {new FileInfo(recorded).Length} bytes, reads back {backController.TotalFrames} frames of {back.Width}x{back.Height}");
                }
                Thread.Sleep(200);
            }
        }

        static int Main(string[] args)
        {
            string video = Path.GetFullPath(args.Length > 0 ? args[0] : "sample.avi");
            string output = Path.GetFullPath(args.Length > 1 ? args[1] : "out");
            Directory.CreateDirectory(output);

            // Virtual camera over a video file, with its controller.
            Virtual(video, output);

            // A webcam (device 0): none on this machine.
            using (var webcam = new CameraCapture(CameraType.Normal, 0, null, null, null))
            {
                Console.WriteLine($"Normal camera 0: opened {webcam.IsOpened}, frame {(webcam.Image == null ? "none" : "yes")}");
            }

            // uEye stand-in.
            using (var ueye = new CameraCapture(CameraType.UEye, 0, null, null, null))
            using (var frame = WaitForFrame(ueye))
            {
                Console.WriteLine($"uEye: opened {ueye.IsOpened}, {ueye.Width}x{ueye.Height}, frame {frame?.Width}x{frame?.Height}, max {frame?.PixelMaxValue}");
            }

            // Canon stand-in through the devices manager.
            CanonDevicesManager.Start();
            foreach (var device in CanonDevicesManager.GetCameras())
            {
                Console.WriteLine($"Canon found: {device.DeviceName} ({device.SerialNumber})");
                using (var canon = new CameraCapture(CameraType.Canon, 0, device.DeviceName, device.SerialNumber, null))
                {
                    var frame = WaitForFrame(canon);
                    Console.WriteLine($"  live view frame {frame?.Width}x{frame?.Height}");
                    var done = new ManualResetEvent(false);
                    string still = null;
                    canon.Capture(Path.Combine(output, "still.jpg"), path => { still = path; done.Set(); });
                    done.WaitOne(5000);
                    Console.WriteLine($"  still: {still} ({(still != null && File.Exists(still) ? new FileInfo(still).Length : 0)} bytes)");
                }
            }
            CanonDevicesManager.Stop();
            return 0;
        }
    }
}
