/*
 * Drives the Core.Windows forms and controls end to end. A virtual camera controller dialog seeks
 * and pauses a generated video, and a capture control shows frames, its status and saved stills
 * for a present or absent video. A barcode camera reads a QR code from a generated video. Further
 * tests cover the base form's header, disposal of a container's children, XML key lookup and form
 * translation. Videos are written at run time through OpenCV. Test bodies that touch controls go
 * through OnUiThread, which runs them on the single message-loop thread started by the static
 * constructor and rethrows their exceptions. PumpUntil keeps messages flowing while a test waits
 * for background frames or timers to reach the UI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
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
using BELNEREN.Core.Windows.Helpers;
using Xunit;
using Session = BELNEREN.Core.Session.Session;

namespace BELNEREN.Tests
{
    /// <summary>Core.Windows forms and controls, run on one shared UI thread under Xvfb.</summary>
    public class WindowsTests
    {
        /// <summary>
        /// The generated video has this many frames, so the track bar maximum, the "25 / 40" label
        /// and the last-frame seek all depend on it.
        /// </summary>
        private const int Frames = 40;

        /// <summary>A 64x48 MJPG video whose frames grow brighter, written through OpenCV at run time.</summary>
        private static string MakeVideo()
        {
            // A unique file name on each call keeps tests from colliding on the same video.
            string path = Path.Combine(Path.GetTempPath(), $"belneren-w-{Guid.NewGuid():N}.avi");
            // Frame i is a flat grey of value i * 6 in all three channels, running from 0 up to
            // 234 at i = 39, which still fits in a byte.
            using (var writer = new OpenCvSharp.VideoWriter(path, OpenCvSharp.FourCC.MJPG, 10, new OpenCvSharp.Size(64, 48), true))
                for (int i = 0; i < Frames; i++)
                    using (var mat = new OpenCvSharp.Mat(48, 64, OpenCvSharp.MatType.CV_8UC3, new OpenCvSharp.Scalar(i * 6, i * 6, i * 6)))
                        writer.Write(mat);
            return path;
        }

        private static CameraCapture OpenVirtualCamera(string video)
        {
            // Init is called here, before the capture is handed to any dialog or control.
            var capture = new CameraCapture(CameraType.Virtual, 0, "", "", video);
            capture.Init();
            return capture;
        }

        /// <summary>
        /// Created on the UI thread, so Invoke on this control runs work on that thread.
        /// </summary>
        private static readonly Control uiThread;

        /// <summary>
        /// Mono's Windows Forms runs timers and posted work (async continuations) on the thread that first used it,
        /// so every test runs on one UI thread kept for the whole run. Mono's Windows Forms also reads the desktop
        /// colours through GTK 2 unless the session is KDE's; OpenCV's native library loads GTK 3, and both in one
        /// process abort it.
        /// </summary>
        static WindowsTests()
        {
            // Set first because the static constructor runs before any test in this class touches
            // Windows Forms.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            Control control = null;
            using (var ready = new ManualResetEventSlim())
            {
                // The control is created and given its handle on the new thread, which makes that
                // thread its owner; ready is set only after that, so uiThread can already Invoke
                // when the constructor returns.
                var thread = new Thread(() =>
                {
                    control = new Control();
                    control.CreateControl();
                    ready.Set();
                    // Application.Run with no form keeps the loop alive for the rest of the
                    // process, and IsBackground still lets the process exit.
                    Application.Run();
                }) { IsBackground = true };
                // Windows Forms expects its UI thread to be STA.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            uiThread = control;
        }

        private static void OnUiThread(Action body)
        {
            Exception error = null;
            // Invoke blocks until the body has finished; the exception is caught inside and
            // rethrown below through ExceptionDispatchInfo, which keeps its original stack trace
            // so the failing assert is reported.
            uiThread.Invoke((MethodInvoker)(() => { try { body(); } catch (Exception e) { error = e; } }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
        private static bool PumpUntil(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                // Tests already run on the UI thread, so DoEvents is what lets timers and posted
                // continuations run during the wait; without it the condition could not change.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checked once more after the loop, so a condition that became true right at the
            // timeout still counts.
            return condition();
        }

        /// <summary>
        /// Searches all descendants by Name and takes the first match; a name that is not found
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        [Fact]
        public void DialogSeeksTheVirtualCameraAndPauseStopsIt()
        {
            string video = MakeVideo();
            OnUiThread(() =>
            {
                using (var capture = OpenVirtualCamera(video))
                {
                    var dialog = new dlgVirtualCameraController(capture, new Point(10, 10));
                    dialog.Show();
                    // A second controller on the same capture, used only to read its paused state
                    // and frame index.
                    var probe = new VirtualCameraCaptureController(capture);
                    var trackBar = Find<TrackBar>(dialog, "tbPlay");
                    var button = Find<ExtendedButton>(dialog, "btnPlayPause");
                    Assert.True(Find<TableLayoutPanel>(dialog, "tableLayoutPanel1").Enabled);
                    Assert.Equal(Frames, trackBar.Maximum);

                    // Frames read while playing move the track bar (FrameIndexChanged, raised off the UI thread).
                    for (int i = 1; i <= 3; i++)
                    {
                        // Each read of Image is expected to move the playing capture on by one
                        // frame, as the later step from 25 to 26 shows; disposing it frees the
                        // bitmap at once.
                        capture.Image?.Dispose();
                        Assert.True(PumpUntil(() => trackBar.Value == i, 10000), $"track bar at {trackBar.Value}");
                    }

                    Action<int> drag = value =>
                    {
                        trackBar.Value = value;
                        // Setting Value does not raise Scroll, so the protected OnScroll is called
                        // through reflection to act like a user drag.
                        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trackBar, new object[] { EventArgs.Empty });
                    };
                    // A drag to 25 pauses, seeks after 500 ms and resumes.
                    drag(25);
                    Assert.True(probe.IsPaused);
                    // Pumping lets the dialog's delayed seek run, after which it resumes play.
                    Assert.True(PumpUntil(() => probe.CurrenFrameIndex == 25 && !probe.IsPaused, 10000), $"frame {probe.CurrenFrameIndex}");
                    Assert.Equal("25 / 40", Find<Label>(dialog, "lblTotals").Text);

                    button.PerformClick();
                    Assert.True(probe.IsPaused);
                    Assert.Equal(ColorHelper.FlatGreen, button.BackColor);
                    // Five reads while paused must leave the index at 25.
                    for (int i = 0; i < 5; i++)
                        capture.Image?.Dispose();
                    Assert.Equal(25, probe.CurrenFrameIndex);

                    button.PerformClick();
                    Assert.False(probe.IsPaused);
                    Assert.Equal(ColorHelper.FlatRed, button.BackColor);
                    capture.Image?.Dispose();
                    Assert.Equal(26, probe.CurrenFrameIndex);

                    // The far end of the track bar seeks to the last frame.
                    Assert.True(PumpUntil(() => trackBar.Value == 26, 10000), $"track bar at {trackBar.Value}");
                    drag(Frames);
                    // A drag to 40 is expected to land on index 39, the last of 40 frames counted
                    // from zero.
                    Assert.True(PumpUntil(() => probe.CurrenFrameIndex == Frames - 1 && !probe.IsPaused, 10000), $"frame {probe.CurrenFrameIndex}");
                    dialog.Close();
                }
            });
            // Deleted only after the UI work, when the capture has been disposed.
            File.Delete(video);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CaptureControlShowsFramesAndItsStatus(bool videoExists)
        {
            // Without a video the path names a file that is never created, so the capture has no
            // frames.
            string video = videoExists ? MakeVideo() : Path.Combine(Path.GetTempPath(), "belneren-missing.avi");
            string still = Path.Combine(Path.GetTempPath(), $"belneren-still-{Guid.NewGuid():N}.png");
            var camera = new Camera { ID = Guid.NewGuid().ToString(), Name = "Line 1" };
            OnUiThread(() =>
            {
                using (var capture = OpenVirtualCamera(video))
                using (var form = new Form { ClientSize = new Size(300, 300) })
                {
                    // CaptureControl is expected to find its capture through this static map keyed
                    // by camera; the entry is removed at the end so it does not carry over into
                    // other tests.
                    Session.CamerasVideoCaptures[camera] = capture;
                    var control = new CaptureControl(camera) { Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    form.Show();
                    var imageBox = Find<BELNERENImageBox>(control, "imageBox");
                    var status = Find<Panel>(control, "panelIsOk");
                    // The return value is ignored: without a video the image stays null, and the
                    // 1.5 s wait only gives the control time to set its status.
                    PumpUntil(() => imageBox.Image != null, videoExists ? 10000 : 1500);
                    Assert.Equal("Line 1", Find<ExtendedButton>(control, "btnTitle").Text);
                    Assert.False(control.IsBarcodeCamera);
                    Assert.Equal(videoExists, control.IsOk);
                    Assert.Equal(videoExists ? Color.Green : Color.Red, status.BackColor);
                    Assert.Equal(videoExists ? new Size(64, 48) : Size.Empty, imageBox.Image?.Size ?? Size.Empty);
                    // Pumping until IsCompleted comes before reading Result, because a
                    // continuation posted to this thread can only run while messages are pumped.
                    var captured = control.CaptureImage(still, null);
                    Assert.True(PumpUntil(() => captured.IsCompleted, 10000));
                    Assert.Equal(videoExists, captured.Result);
                    Assert.Equal(videoExists, File.Exists(still));
                    Session.CamerasVideoCaptures.Remove(camera);
                }
            });
            File.Delete(still);
            if (videoExists)
                File.Delete(video);
        }

        [Fact]
        public void BarcodeCameraListsTheCodesItReads()
        {
            // The picture and the video share one GUID and differ only in their extension.
            string picture = Path.Combine(Path.GetTempPath(), $"belneren-qr-{Guid.NewGuid():N}.png");
            string video = Path.ChangeExtension(picture, ".avi");
            using (var bmp = new Bitmap(160, 120))
            {
                using (var g = Graphics.FromImage(bmp))
                using (var code = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 100, Height = 100, Margin = 1 } }.Write("BELNEREN-7"))
                {
                    g.Clear(Color.White);
                    // The 100x100 code sits at (30,10) on a white 160x120 frame.
                    g.DrawImage(code, 30, 10);
                }
                bmp.Save(picture);
            }
            // The same still is written as all ten frames, so every frame carries the code.
            using (var frame = OpenCvSharp.Cv2.ImRead(picture))
            using (var writer = new OpenCvSharp.VideoWriter(video, OpenCvSharp.FourCC.MJPG, 10, new OpenCvSharp.Size(160, 120), true))
                for (int i = 0; i < 10; i++)
                    writer.Write(frame);
            var shape = new BELNEREN.Core.Models.Shape.Rectangle();
            // The rectangle from (20,5) to (140,115) encloses the code, which spans 30..130 by
            // 10..110.
            shape.AddPointFromGUI(new CPoint(20, 5));
            shape.AddPointFromGUI(new CPoint(140, 115));
            shape.ComparisonSettings.Settings.Add(new BELNEREN.Core.Models.Comparison.BELNERENSetting { ComparisonMethod = ComparisonMethod.GrayPoints });
            var scene = new CameraScene("scene", 1, new BELNEREN.Core.Models.Image.CImage(picture, 255));
            scene.AddShape(shape);
            // With this scene on the camera, IsBarcodeCamera is expected to be true, unlike the
            // plain camera in the previous test.
            var camera = new Camera { ID = Guid.NewGuid().ToString(), Name = "Labels", Scenes = { scene } };
            OnUiThread(() =>
            {
                using (var capture = OpenVirtualCamera(video))
                using (var form = new Form { ClientSize = new Size(300, 300) })
                {
                    Session.CamerasVideoCaptures[camera] = capture;
                    var control = new CaptureControl(camera) { Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    form.Show();
                    Assert.True(control.IsBarcodeCamera);
                    Assert.True(PumpUntil(() => control.IsOk, 10000));
                    // Barcodes maps a shape name to the text decoded inside it, and exactly one
                    // pair is expected.
                    Assert.Equal(new KeyValuePair<string, string>(shape.Name, "BELNEREN-7"), Assert.Single(control.Barcodes));
                    // The prefix goes through the T translation extension, so the expected text
                    // follows the current language.
                    Assert.Equal("Detected barcodes:".T() + " BELNEREN-7", Find<Label>(control, "lblResults").Text);
                    Session.CamerasVideoCaptures.Remove(camera);
                }
            });
            File.Delete(video);
            File.Delete(picture);
        }

        [Fact]
        public void FrmBaseTextReachesItsHeader()
        {
            OnUiThread(() =>
            {
                var form = new frmBase { Text = "Inspection" };
                form.Show();
                // Setting Text is expected to reach both the header's Text and its lblTitle label.
                Assert.Equal("Inspection", form.Header.Text);
                Assert.Equal("Inspection", Find<Label>(form.Header, "lblTitle").Text);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);

                var minimize = Find<ExtendedButton>(form.Header, "btnMinimize");
                Assert.False(minimize.Visible);
                form.ShowMinimizeBox();
                Assert.True(minimize.Visible);

                // PerformClick does nothing on a hidden or disabled button, so this also shows the
                // close button is usable; the modeless form ends up disposed.
                Find<ExtendedButton>(form.Header, "btnClose").PerformClick();
                Assert.True(form.IsDisposed);
            });
        }

        [Fact]
        public void DisposeContentOnlyDisposesEveryChildButNotTheContainer()
        {
            OnUiThread(() =>
            {
                using (var panel = new Panel())
                {
                    var children = new Control[] { new Button(), new Label(), new TextBox(), new Panel() };
                    panel.Controls.AddRange(children);
                    // The using block still disposes the panel, but only after the check that
                    // DisposeContentOnly left it alive.
                    panel.DisposeContentOnly();
                    Assert.All(children, c => Assert.True(c.IsDisposed));
                    Assert.False(panel.IsDisposed);
                }
            });
        }

        [Fact]
        public void XMLFileFindsAKeyPastCommentsAndText()
        {
            // The comment node and the stray text before the add element must both be skipped.
            var file = new BELNEREN.Core.Windows.Models.XMLFile(fileContent: "<configuration><!-- paths --><appSettings>text<add key=\"tr\" value=\" 2 \"/></appSettings></configuration>");
            // Lookup ignores case, so TR finds tr, and the value " 2 " comes back trimmed.
            Assert.Equal("2", file.GetValue("TR"));
        }

        [Theory]
        [InlineData(2, "Sanal kamera EN", RightToLeft.No)]
        [InlineData(3, "Sanal kamera AR", RightToLeft.Yes)]
        public void FormControlsAreTranslated(int languageId, string title, RightToLeft direction)
        {
            var language = LanguagesFactory.GetLanguage(languageId);
            // Writes a two-row translation file for this language before the language is made
            // current; each row maps English text to a text derived from the title.
            language.FilePath.ToXmlFile(new List<LanguageRow> { new LanguageRow("Virtual camera controller", title), new LanguageRow("Name", title + " name") });
            try
            {
                // Set outside OnUiThread; the finally resets it to null so later tests are not
                // translated.
                LocalizerHelper.CurrentLanguage = language;
                OnUiThread(() =>
                {
                    // A null capture is enough here, because only the dialog's title and direction
                    // are checked.
                    using (var dialog = new dlgVirtualCameraController(null, Point.Empty))
                    {
                        Assert.Equal(title, dialog.Text);
                        // Language 3 is expected to switch the dialog to right-to-left, and
                        // language 2 is expected not to.
                        Assert.Equal(direction, dialog.RightToLeft);
                    }
                    // A grid translates its column headers only.
                    using (var form = new Form())
                    {
                        var grid = new DataGridView { Text = "Name" };
                        grid.Columns.Add("c", "Name");
                        form.Controls.Add(grid);
                        form.TranslateForm();
                        Assert.Equal(title + " name", grid.Columns[0].HeaderText);
                        // The grid's own Text stays untranslated even though it matches a row in
                        // the file.
                        Assert.Equal("Name", grid.Text);
                    }
                });
            }
            finally
            {
                LocalizerHelper.CurrentLanguage = null;
            }
        }
    }
}
