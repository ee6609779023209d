/*
 * A small always-on-top dialog that controls playback of a camera capture through a
 * VirtualCameraCaptureController. The track bar mirrors the controller's frame index, the
 * play/pause button mirrors its paused state, and dragging the bar seeks. Controller events are
 * routed through EmptyAction/ParameterAction so the controls are touched on the UI thread. The
 * constructor must run InitializeComponent before Translate and Init, because both use
 * designer-created controls. The controller is disposed when the dialog closes.
 */
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.CameraCapture;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Helpers;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace BELNEREN.Core.Windows.Forms
{
    public partial class dlgVirtualCameraController : dlgBase
    {
        /// <summary>
        /// Created in Init; every handler below assumes it is set.
        /// </summary>
        VirtualCameraCaptureController Controller;
        public dlgVirtualCameraController(ICameraCapture capture, Point showLocation)
        {
            InitializeComponent();
            Translate();
            Style();
            Init(capture, showLocation);
        }

        private void Init(ICameraCapture capture, Point showLocation)
        {
            // Manual start position is needed for the Location assignment below to take effect.
            StartPosition = FormStartPosition.Manual;
            Location = showLocation;
            Controller = new VirtualCameraCaptureController(capture);
            InitValues();
        }
        private void InitValues()
        {
            // The panel is enabled only if the controller is running when the dialog opens; later
            // events do not change this.
            this.tableLayoutPanel1.Enabled = Controller.IsRunning;
            this.lblTotals.Text = Controller.TotalFrames.ToString();
            // Maximum is TotalFrames, while seeks clamp to TotalFrames - 1. With 100 frames the
            // bar spans 0..100, and dropping it at 100 seeks frame 99.
            this.tbPlay.Maximum = Controller.TotalFrames;
            // If the value changes, ValueChanged fires and replaces the plain total in the label
            // with "value / maximum".
            this.tbPlay.Value = Controller.CurrenFrameIndex;
            Controller.FrameIndexChanged += Controller_FrameIndexChanged;
            Controller.StateChanged += Controller_StateChanged;
            SetButtonAndScrolImage();
            this.tbPlay.Scroll += TbPlay_Scroll;
        }

        private void SetButtonAndScrolImage()
        {
            // When paused, the button shows a green play icon; when running, a red pause icon.
            if (Controller.IsPaused)
            {
                this.btnPlayPause.Image = ResourceHelper.Media_Play_32;
                this.btnPlayPause.SetBackColor(ColorHelper.FlatGreen);
            }
            else
            {
                this.btnPlayPause.Image = ResourceHelper.Media_Pause_32;
                this.btnPlayPause.SetBackColor(ColorHelper.FlatRed);             
            }

        }

        /// <summary>
        /// The bool argument is ignored; the button state is re-read from IsPaused on the UI
        /// thread.
        /// </summary>
        private void Controller_StateChanged(object sender, bool e)
        {
            this.EmptyAction(c =>
            {
                SetButtonAndScrolImage();
            });
        }

        private void Controller_FrameIndexChanged(object sender, int e)
        {
            // Sets the bar to the controller's frame with the seek handler detached. ValueChanged
            // still fires and refreshes the label.
            this.ParameterAction(e, (c,v) =>
            {
                this.tbPlay.Scroll -= TbPlay_Scroll;
                this.tbPlay.Value = v;
                this.tbPlay.Scroll += TbPlay_Scroll;
            });
        }

        private void Style()
        {
        }

        private void Translate()
        {
            this.TranslateForm();
        }
        /// <summary>
        /// Debounces seeking. A running controller is paused and toResum is set. After 500 ms the
        /// seek happens only if the bar still holds the captured value. Example: dragging quickly
        /// through 10, 20 and 30 makes the first two calls return early; the last one seeks to 30
        /// and resumes playback.
        /// </summary>
        private async void TbPlay_Scroll(object sender, EventArgs e)
        {
            var v = tbPlay.Value;
            if(!Controller.IsPaused)
            {
                Controller.Pause();
                toResum = true;
            };
            //// wait for 500 ms to prefer user to choose
            await Task.Delay(500);
            if (v != tbPlay.Value) return;
            Controller.CurrenFrameIndex = Math.Min(v, Controller.TotalFrames - 1);
            if (toResum) { Controller.Resum(); toResum = false; };
        }

        /// <summary>
        /// Shared by overlapping Scroll calls, so the call that finally seeks resumes playback even
        /// if an earlier call did the pausing.
        /// </summary>
        bool toResum = false;
        private void BtnPlayPause_Click(object sender, EventArgs e)
        {
            // Toggles playback, then refreshes the button right away instead of waiting for
            // StateChanged.
            if (Controller.IsPaused)
            {
                Controller.Resum();               
            }
            else
            {
                Controller.Pause();             
            }
            SetButtonAndScrolImage();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs after the base close handling, so the controller stays usable until the dialog
            // has closed.
            Controller.Dispose();
        }

        private void TbPlay_ValueChanged(object sender, EventArgs e)
        {
            this.EmptyAction(c =>
            {
                // Shows, for example, "25 / 100".
                lblTotals.Text = $"{tbPlay.Value} / {tbPlay.Maximum}";
            });
        }
    }
}
