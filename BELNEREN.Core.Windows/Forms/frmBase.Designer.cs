using BELNEREN.Core.Windows.Controls;

namespace BELNEREN.Core.Windows.Forms
{
    partial class frmBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private FormHeader formHeader1;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            formHeader1 = new BELNEREN.Core.Windows.Controls.FormHeader();
            SuspendLayout();
            // 
            // formHeader1
            // 
            formHeader1.Dock = System.Windows.Forms.DockStyle.Top;
            formHeader1.Location = new System.Drawing.Point(0, 0);
            formHeader1.Name = "formHeader1";
            formHeader1.Size = new System.Drawing.Size(405, 30);
            formHeader1.TabIndex = 0;
            // 
            // frmBase
            // 
            ClientSize = new System.Drawing.Size(405, 304);
            Controls.Add(formHeader1);
            Name = "frmBase";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ResumeLayout(false);
        }

        #endregion
    }
}
