using BELNEREN.Core.Windows.Controls;
using BELNEREN.Core.Windows.Helpers;
using System.ComponentModel;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Forms
{
    /// <summary>
    /// A borderless dialog with a 1 px border and a 30 px header that shows its text. The header
    /// is added first, so a dialog's own controls go inside the border below it.
    /// </summary>
    public class dlgBase : Form
    {
        /// <summary>
        /// Created before the base form's constructor runs, so Text always has a header to go to.
        /// </summary>
        private readonly FormHeader header = new FormHeader();

        /// <summary>
        /// Gets/Sets the text shown in the dialog's header
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        public override string Text
        {
            get => header?.Text;
            set
            {
                if (header != null)
                    header.Text = value;
            }
        }

        public dlgBase()
        {
            SuspendLayout();
            FormBorderStyle = FormBorderStyle.None;
            Padding = new Padding(1);
            BackColor = ColorHelper.FormBackColor;
            ForeColor = ColorHelper.FormForeColor;
            Font = FontHelper.DefaultFont;
            header.Dock = DockStyle.Top;
            header.Name = "header";
            header.Size = new System.Drawing.Size(498, 30);
            header.Font = FontHelper.DialogHeaderFont;
            Controls.Add(header);
            ResumeLayout(false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ColorHelper.DialogBorderColor, ButtonBorderStyle.Solid);
        }
    }
}
