/*
 * A WinForms tile that shows one camera's live feed: a title button, an image box, a status strip
 * and a results label. The constructor builds the child controls, and LoadData then picks barcode
 * mode and starts a 50 ms timer. Each tick looks up this camera's capture in the session registry,
 * copies its frame into the shared image field and colours the status strip. On barcode cameras
 * the tick also starts a scan of the first scene when none is running, draws the scene's shapes
 * and refreshes the barcode list. CaptureImage asks the same capture to save a file and waits a
 * bounded time for its callback, and dragging in the image box pans the view.
 */
using BELNEREN.Core.Extensions;
using BELNEREN.Core.Interfaces;
using BELNEREN.Core.Models.Barcode;
using BELNEREN.Core.Models.Camera;
using BELNEREN.Core.Models.Comparison;
using BELNEREN.Core.Models.Transform;
using BELNEREN.Core.Windows.Extensions;
using BELNEREN.Core.Windows.Helpers;
using BELNEREN.Core.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Controls
{
    public class CaptureControl : UserControl
    {
        /// <summary>
        /// A count of 5 ms polls in CaptureImage, not a time in milliseconds.
        /// </summary>
        private const int MAX_TIME_OUT_CAPTURE = 150;

        /// <summary>
        /// Hides the inherited Font so that only this control can set it; Style assigns the shared
        /// default font.
        /// </summary>
        public new Font Font { get => base.Font; private set => base.Font = value; }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Color BackColor { get => base.BackColor; private set => base.BackColor = value; }
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new Color ForeColor { get => base.ForeColor; private set => base.ForeColor = value; }

        private bool isOk;
        /// <summary>
        /// Each tick that gets scan results replaces this field with a new list rather than
        /// changing it, so a list already handed out by Barcodes is left as it was.
        /// </summary>
        private List<KeyValuePair<string, string>> barcodes = new List<KeyValuePair<string, string>>();
        [Browsable(false)]

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private IImage image;
        /// <summary>
        /// Non-barcode cameras get a new empty list on each read.
        /// </summary>
        public List<KeyValuePair<string, string>> Barcodes => IsBarcodeCamera ? barcodes : new List<KeyValuePair<string, string>>();

        public bool IsOk
        {
            get => isOk;
            // Repaints the status strip green for true and red for false on every set, even when
            // the value does not change.
            private set
            {
                isOk = value;
                if (isOk)
                    panelIsOk.BackColor = Color.Green;
                else
                    panelIsOk.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// LoadData computes this once, but a later set switches both the scan branch in timer_Tick
        /// and what Barcodes returns.
        /// </summary>
        public bool IsBarcodeCamera { get; set; } 
        public Camera Camera { get; }

        private bool isProcessing;
        /// <summary>
        /// mouseClicked and PrevPoint track a drag from MouseDown to MouseUp, and PrevPoint moves
        /// on each MouseMove so each pan step covers only the latest mouse delta.
        /// </summary>
        private bool mouseClicked;
        private Point PrevPoint;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private ExtendedButton btnTitle;
        private BELNERENImageBox imageBox;
        private Timer timer;
        private Label lblResults;
        private Panel panelIsOk;

        /// <summary>
        /// LoadData needs the child controls created, and it enables the timer last.
        /// </summary>
        public CaptureControl(Camera camera)
        {
            Camera = camera;
            InitializeComponent();
            Translate();
            Style();
            LoadData();
        }

        private void LoadData()
        {
            // A null camera leaves the title text null.
            btnTitle.Text = Camera?.Name;
            // A camera counts as a barcode camera only when its first scene has at least one
            // shape. Any null along the chain gives false.
            IsBarcodeCamera = Camera?.Scenes?.Count > 0 && Camera?.Scenes?[0]?.Shapes?.Count > 0;
            if (IsBarcodeCamera)
               lblResults.Text = "Detected barcodes:".T();
            imageBox.FullImage = true;
            timer.Enabled = true;
        }

        private void Style()
        {
            // Style runs after InitializeComponent, so this replaces the font-based scaling set
            // there.
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = FontHelper.DefaultFont;
            tableLayoutPanel1.BackColor = ColorHelper.CaptureControlBackColor;
            tableLayoutPanel1.ForeColor = ColorHelper.CaptureControlForeColor;
        }

        private void Translate()
        {

        }
        /// <summary>
        /// Runs every 50 ms on the UI thread. The isProcessing flag makes a tick that arrives while
        /// an earlier one is still running return at once, so frames are skipped rather than
        /// stacked.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (isProcessing)
                return;
            isProcessing = true;
            // With no registered capture the tick does nothing, so the status strip keeps its last
            // colour.
            var capt = getCameraCapture();
            if (capt != null)
            {
                // capt.Image is disposed when this block ends, so after it the tick uses only the
                // image field that was filled through ref.
                using (var img = capt.Image)
                {
                     img.CopyFromImageTo(ref image);
                }
                // A frame that is present but from a busy capture still counts as not OK.
                IsOk = image != null && !image.IsEmpty && !capt.IsBusy;

                if (image != null && !image.IsEmpty)
                {
                    if (IsBarcodeCamera)
                    {
                        var scene = Camera?.Scenes?.Count > 0 ? Camera?.Scenes?[0] : null;
                        if (scene != null )
                        {
                            // The scan gets image.Clone() rather than image, because the next
                            // lines draw on image and pass it to the image box.
                            if (!scene.IsTaskRuning)
                                scene.ScanBarcodes(image.Clone(), null);
                            var shps = scene.Shapes;
                            var trans = scene.LastShapesTransformations();
                            // Shapes are drawn straight onto the shared image, so the displayed
                            // frame carries the overlays.
                            image.Draw(image.Size, shps, trans, null, true, false, false, null, false);
                            var results = scene.LastShapesScanBarcodeResults();
                            // If this pass has no results, the previous barcode list is kept as it
                            // was.
                            if (results.Count > 0)
                            {
                                var lst = new List<KeyValuePair<string, string>>();
                                // Only shapes with at least one result are kept, each with its
                                // first barcode. For results A with 2 hits and B with 0, the list
                                // holds only A's first barcode. If every result is empty, the list
                                // becomes empty.
                                results.ForEach(x => { if (x.ResultsCount > 0) lst.Add(new KeyValuePair<string, string>(x.ShapeName, x.FirstBarcode)); });
                                barcodes = lst;
                            }
                        }
                        // On a barcode camera this replaces the feed-health value set above. Here
                        // the tile is green only while at least one barcode is listed.
                        IsOk = Barcodes.Count > 0;
                        // Values "123" and "456" give "123, 456".
                        var s = string.Join(", ", Barcodes.Select(x => x.Value));
                        lblResults.Text = "Detected barcodes:".T() + " " + s;
                    }
                    if (imageBox != null)
                        imageBox.Image = image;
                }
            }
            isProcessing = false;
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // The timer is stopped before the image is disposed, so no later tick reads a disposed
            // image.
            if (timer != null && timer.Enabled)
                timer.Enabled = false;
            image?.Dispose();
            imageBox?.Dispose();
        }

        
        public ICameraCapture getCameraCapture()
        {
            // When no capture is registered for this camera, FirstOrDefault yields a default pair,
            // so this returns null.
            return Session.Session.CamerasVideoCaptures.FirstOrDefault(x => x.Key.ID == Camera?.ID).Value;
        }

        public async Task<bool> CaptureImage(string fileName, Action<string> finishCapture)
        {
            // With no capture for this camera the method returns false at once, and finishCapture
            // is never called.
            var cap = getCameraCapture();
            bool finished = false;
            bool isOk = false;
            int wait = 0;
            if (cap != null)
            {
                // The starting result is what Capture returns. The callback only sets finished,
                // which the loop below polls.
                isOk = cap.Capture(fileName, (f) =>
                {
                    finished = true;
                    finishCapture?.Invoke(f);
                });
                // Polls for at least 150 × 5 ms = 750 ms. Task.Delay rounds up to the system timer
                // tick, so the real wait is usually longer.
                while (!finished && wait < MAX_TIME_OUT_CAPTURE)
                {
                    await Task.Delay(5);
                    wait++;
                }
                // A callback that comes after the timeout still reaches finishCapture, but the
                // method has already returned false.
                if (wait == MAX_TIME_OUT_CAPTURE)
                    isOk = false;
            }
            return isOk;
        }

        private void imageBox_MouseDown(object sender, MouseEventArgs e)
        {
            mouseClicked = true;
            // The press point is the first reference for the drag deltas in MovePortViewFrom.
            PrevPoint = e.Location;
        }

        private void imageBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseClicked)
            {
                MovePortViewFrom(PrevPoint, e.Location);
                PrevPoint = e.Location;
            }
        }

        private void imageBox_MouseUp(object sender, MouseEventArgs e)
        {
            this.mouseClicked = false;
        }

        /// <summary>
        /// The view centre moves opposite to the mouse, so the picture follows the cursor. Dragging
        /// from (100,100) to (110,100) moves the centre by -10 in X.
        /// </summary>
        private void MovePortViewFrom(Point prevPoint, Point location)
        {
            var cp = imageBox.CenterView;
            cp.Offset(prevPoint.X - location.X, prevPoint.Y - location.Y);
            imageBox.CenterView = cp;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the timer, so disposing it here also disposes the timer.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a single column of four rows: a 30 px title, the image filling the rest, a 20
        /// px status strip in row 2 and a 30 px results label in row 3, whatever order they are
        /// added in. The timer is created disabled, and LoadData enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.btnTitle = new ExtendedButton();
            this.imageBox = new BELNERENImageBox();
            this.lblResults = new Label();
            this.panelIsOk = new Panel();
            this.timer = new Timer(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.btnTitle, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.imageBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblResults, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.panelIsOk, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new Size(300, 300);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // btnTitle
            // 
            this.btnTitle.Dock = DockStyle.Fill;
            this.btnTitle.Location = new Point(0, 0);
            this.btnTitle.Margin = new Padding(0);
            this.btnTitle.Name = "btnTitle";
            this.btnTitle.Size = new Size(300, 30);
            this.btnTitle.TabIndex = 0;
            this.btnTitle.UseVisualStyleBackColor = false;
            // 
            // imageBox
            // 
            this.imageBox.Dock = DockStyle.Fill;
            this.imageBox.Location = new Point(3, 33);
            this.imageBox.Name = "imageBox";
            this.imageBox.Size = new Size(294, 214);
            this.imageBox.TabIndex = 2;
            this.imageBox.TabStop = false;
            this.imageBox.MouseDown += new MouseEventHandler(this.imageBox_MouseDown);
            this.imageBox.MouseMove += new MouseEventHandler(this.imageBox_MouseMove);
            this.imageBox.MouseUp += new MouseEventHandler(this.imageBox_MouseUp);
            // 
            // lblResults
            // 
            this.lblResults.Anchor = AnchorStyles.Left;
            this.lblResults.AutoSize = true;
            this.lblResults.Location = new Point(3, 278);
            this.lblResults.Name = "lblResults";
            this.lblResults.Size = new Size(0, 13);
            this.lblResults.TabIndex = 3;
            // 
            // panelIsOk
            // 
            this.panelIsOk.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelIsOk.Location = new Point(0, 250);
            this.panelIsOk.Margin = new Padding(0);
            this.panelIsOk.Name = "panelIsOk";
            this.panelIsOk.Size = new Size(300, 20);
            this.panelIsOk.TabIndex = 4;
            // 
            // timer
            // 
            this.timer.Interval = 50;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // CaptureControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "CaptureControl";
            this.Size = new Size(300, 300);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
