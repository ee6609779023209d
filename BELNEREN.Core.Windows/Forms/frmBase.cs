/*
 * A base form topped by a docked FormHeader. Text is redirected to the header, and ShowMinimizeBox
 * and ShowSupportButton switch on header buttons. WindowState is hidden from the designer property
 * grid, with maximized as its default.
 */
using BELNEREN.Core.Windows.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BELNEREN.Core.Windows.Forms
{
    public partial class frmBase : Base
    {
        /// <summary>
        /// Gets/Sets The Windows State
        /// </summary>
        [Browsable(false)]
        [DefaultValue(FormWindowState.Maximized)]
        public new System.Windows.Forms.FormWindowState WindowState { get => base.WindowState; set => base.WindowState = value; }

        /// <summary>
        /// Gets Formheader Object
        /// </summary>
        [Browsable(false)]
        public FormHeader Header { get => formHeader1; }
        public frmBase() : base()
        {
            // Creates formHeader1. Before this, reading Text returns null and setting it is
            // discarded.
            InitializeComponent();
        }

        /// <summary>
        /// Gets/Sets The Text Of Form
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        public override string Text
        {
            get => formHeader1?.Text;
            set
            {
                if (formHeader1 != null)
                    formHeader1.Text = value;
            }
        }

        /// <summary>
        /// Needs the header created in the constructor; until then formHeader1 is null.
        /// </summary>
        public void ShowMinimizeBox()
        {
            formHeader1.ShowMinimize = true;
        }

        public void ShowSupportButton()
        {
            formHeader1.ShowSupport = true;
        }
    }
}
