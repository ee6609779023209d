using BELNEREN.Core.Helpers;
using BELNEREN.Core.Windows.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Controls
{
    /// <summary>
    /// The title bar of a borderless form: shows the form's text, closes the form, and optionally
    /// minimizes it or opens the support page. Holding it down drags the window.
    /// </summary>
    public class FormHeader : UserControl
    {
        private Label lblTitle;
        private ExtendedButton btnClose;
        private ExtendedButton btnMinimize;
        private ExtendedButton btnSupport;
        /// <summary>
        /// The flag is stored separately from the button's Visible, which reads false whenever the
        /// header itself is hidden.
        /// </summary>
        private bool showMinimize;
        private bool showSupport;

        /// <summary>
        /// Gets/Sets the title shown in the header
        /// </summary>
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            // The label is null-checked so a read or write before InitializeComponent creates it
            // returns null or is dropped instead of throwing.
            get => lblTitle?.Text;
            set
            {
                if (lblTitle != null)
                    lblTitle.Text = value;
            }
        }

        /// <summary>
        /// Shows or hides the minimize button
        /// </summary>
        [DefaultValue(false)]
        public bool ShowMinimize
        {
            get => showMinimize;
            set
            {
                showMinimize = value;
                btnMinimize.Visible = value;
            }
        }

        /// <summary>
        /// Shows or hides the support button
        /// </summary>
        [DefaultValue(false)]
        public bool ShowSupport
        {
            get => showSupport;
            set
            {
                showSupport = value;
                btnSupport.Visible = value;
            }
        }

        public FormHeader()
        {
            InitializeComponent();
            // Style must run after InitializeComponent because it calls into the buttons, which
            // are null until then.
            Style();
        }

        private void Style()
        {
            BackColor = ColorHelper.HeaderBackColor;
            ForeColor = ColorHelper.HeaderForeColor;
            Font = FontHelper.FormHeaderFont;
            btnClose.SetBackColor(ColorHelper.HeaderBackColor);
            btnMinimize.SetBackColor(ColorHelper.HeaderBackColor);
            btnSupport.SetBackColor(ColorHelper.HeaderBackColor);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            FindForm()?.Close();
        }

        private void btnMinimize_Click(object sender, EventArgs e)
        {
            var frm = FindForm();
            if (frm != null)
                frm.WindowState = FormWindowState.Minimized;
        }

        private void btnSupport_Click(object sender, EventArgs e)
        {
            Process.Start(VersionHelper.SupportUrl);
        }

        /// <summary>
        /// This handler is wired to both the label and the control, since the filling label would
        /// otherwise receive every press. Only the left button starts a drag.
        /// </summary>
        private void header_MouseDown(object sender, MouseEventArgs e)
        {
            var frm = FindForm();
            if (e.Button == MouseButtons.Left && frm != null)
                NativeHelper.MoveHandle(frm.Handle);
        }

        /// <summary>
        /// Add order sets docking. The label, added first, fills whatever the right-docked buttons
        /// leave. The close button, added last, docks first and so sits at the far right, with
        /// minimize and support to its left.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.btnClose = new ExtendedButton();
            this.btnMinimize = new ExtendedButton();
            this.btnSupport = new ExtendedButton();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new Padding(6, 0, 0, 0);
            this.lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTitle.MouseDown += new MouseEventHandler(this.header_MouseDown);
            // 
            // btnSupport
            // 
            this.btnSupport.Dock = DockStyle.Right;
            this.btnSupport.Name = "btnSupport";
            this.btnSupport.Size = new Size(30, 30);
            this.btnSupport.Text = "?";
            this.btnSupport.Visible = false;
            this.btnSupport.Click += new EventHandler(this.btnSupport_Click);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Dock = DockStyle.Right;
            this.btnMinimize.Name = "btnMinimize";
            this.btnMinimize.Size = new Size(30, 30);
            this.btnMinimize.Text = "_";
            this.btnMinimize.Visible = false;
            this.btnMinimize.Click += new EventHandler(this.btnMinimize_Click);
            // 
            // btnClose
            // 
            this.btnClose.Dock = DockStyle.Right;
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(30, 30);
            this.btnClose.Text = "X";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // FormHeader
            // 
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnSupport);
            this.Controls.Add(this.btnMinimize);
            this.Controls.Add(this.btnClose);
            this.Name = "FormHeader";
            this.Size = new Size(405, 30);
            this.MouseDown += new MouseEventHandler(this.header_MouseDown);
            this.ResumeLayout(false);
        }
    }
}
