using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Factories;
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Models;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.CameraCapture;
using BELNEREN.Core.Windows.Controls;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Windows.Example
{
    /// <summary>
    /// Opens a frmBase window holding a CaptureControl on a virtual camera (the video file given as argument; a
    /// short test video is written there first when the file does not exist) and the dlgVirtualCameraController
    /// for it, with the texts in Turkish (the default language) from a Lang file written here, and prints the
    /// disk-space check. With --script it also plays, pauses and seeks through the dialog's own button and
    /// track bar, prints the video position after each step, and closes.
    /// Usage: xvfb-run -a mono Windows.Example.exe video.avi [--script]
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: mono Windows.Example.exe <video file> [--script]");
                return 2;
            }
            // Mono's Windows Forms reads the desktop's colours through GTK 2 unless the session is KDE's, and OpenCV's
            // native library has already loaded GTK 3: both in one process abort it. KDE's path reads a file instead.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            string video = Path.GetFullPath(args[0]);
            if (!File.Exists(video))
                MakeVideo(video, 120);

            WriteTurkishTexts();
            LocalizerHelper.CurrentLanguage = LanguagesFactory.GetDefaultLanguage();

            var disk = BELNEREN.Core.Windows.Helpers.HardwareHelper.CheckDiskSpace();
            Console.WriteLine($"Disk space check: {disk.Status} (free: {disk.FreeSpaceAsString})");

            var camera = new Camera { ID = "cam-1", Name = "Virtual camera", CameraType = CameraType.Virtual, SourceFilePath = video };
            var capture = new CameraCapture(CameraType.Virtual, 0, "", "", video);
            capture.Init();
            BELNEREN.Core.Session.Session.CamerasVideoCaptures[camera] = capture;
            Console.WriteLine($"Virtual camera: {video} ({capture.Width}x{capture.Height}, opened: {capture.IsOpened})");

            var form = new frmBase { Text = "BELNEREN Windows example" };
            form.ShowMinimizeBox();
            form.ShowSupportButton();
            var captureControl = new CaptureControl(camera) { Dock = DockStyle.Fill };
            form.Controls.Add(captureControl);
            form.Controls.SetChildIndex(captureControl, 0);
            form.TranslateForm();
            Console.WriteLine($"Window title: {form.Text}");

            var dialog = new dlgVirtualCameraController(capture, new Point(40, 420));
            Console.WriteLine($"Dialog title: {dialog.Text}");
            form.Shown += (s, e) =>
            {
                dialog.Show(form);
                if (args.Contains("--script"))
                    RunScript(form, dialog, captureControl, capture);
            };
            Application.Run(form);
            capture.Dispose();
            return 0;
        }

        /// <summary>
        /// Plays the user: after one second presses pause, then drags the track bar to the middle, then presses
        /// play; prints the position read through a second controller on the same video at each step.
        /// </summary>
        private static void RunScript(Form form, Form dialog, CaptureControl captureControl, CameraCapture capture)
        {
            var probe = new VirtualCameraCaptureController(capture);
            var button = (Button)dialog.Controls.Find("btnPlayPause", true)[0];
            var trackBar = (TrackBar)dialog.Controls.Find("tbPlay", true)[0];
            var steps = new List<Action>
            {
                () => Console.WriteLine($"playing: frame {probe.CurrenFrameIndex}, paused {probe.IsPaused}, status {(captureControl.IsOk ? "green" : "red")}"),
                () => { button.PerformClick(); Console.WriteLine($"pause pressed: frame {probe.CurrenFrameIndex}, paused {probe.IsPaused}"); },
                () => Console.WriteLine($"one second later: frame {probe.CurrenFrameIndex}, paused {probe.IsPaused}"),
                () =>
                {
                    button.PerformClick();
                    trackBar.Value = trackBar.Maximum / 2;
                    // What a drag of the thumb raises: the dialog's Scroll handler seeks after 500 ms.
                    typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trackBar, new object[] { EventArgs.Empty });
                    Console.WriteLine($"play pressed, track bar dragged to {trackBar.Value}");
                },
                () => Console.WriteLine($"after the seek: frame {probe.CurrenFrameIndex}, paused {probe.IsPaused}, label '{dialog.Controls.Find("lblTotals", true)[0].Text}'"),
                () => Console.WriteLine($"one second later: frame {probe.CurrenFrameIndex}, paused {probe.IsPaused}"),
                () => form.Close(),
            };
            var timer = new Timer { Interval = 1000 };
            timer.Tick += (s, e) =>
            {
                var step = steps[0];
                steps.RemoveAt(0);
                if (steps.Count == 0)
                    timer.Stop();
                step();
            };
            timer.Start();
        }

        /// <summary>
        /// The Turkish texts of this example's windows (the program's own Lang files are not part of the repository).
        /// </summary>
        private static void WriteTurkishTexts()
        {
            var rows = new List<LanguageRow>
            {
                new LanguageRow("BELNEREN Windows example", "BELNEREN Windows örneği"),
                new LanguageRow("Virtual camera controller", "Sanal kamera denetimi"),
                new LanguageRow("Virtual camera", "Sanal kamera"),
            };
            LanguagesFactory.GetDefaultLanguage().FilePath.ToXmlFile(rows);
        }

        /// <summary>
        /// Writes an MJPG video of a square moving over a gradient, with the frame number in each frame.
        /// </summary>
        private static void MakeVideo(string path, int frames)
        {
            using (var writer = new OpenCvSharp.VideoWriter(path, OpenCvSharp.FourCC.MJPG, 25, new OpenCvSharp.Size(640, 480), true))
            {
                for (int i = 0; i < frames; i++)
                {
                    using (var mat = new OpenCvSharp.Mat(480, 640, OpenCvSharp.MatType.CV_8UC3, new OpenCvSharp.Scalar(90, 60 + i, 30)))
                    {
                        OpenCvSharp.Cv2.Rectangle(mat, new OpenCvSharp.Rect(20 + i * 4, 180, 120, 120), new OpenCvSharp.Scalar(40, 200, 240), -1);
                        OpenCvSharp.Cv2.PutText(mat, "frame " + i, new OpenCvSharp.Point(20, 60), OpenCvSharp.HersheyFonts.HersheySimplex, 1.5, OpenCvSharp.Scalar.White, 3);
                        writer.Write(mat);
                    }
                }
            }
            Console.WriteLine($"Wrote a {frames}-frame test video to {path}");
        }
    }
}
