using BELNEREN.Core.Windows.Controls;

namespace BELNEREN.Core.Windows.Forms
{
    partial class dlgVirtualCameraController
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ExtendedButton btnPlayPause;
        private System.Windows.Forms.TrackBar tbPlay;
        private System.Windows.Forms.Label lblTotals;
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
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnPlayPause = new BELNEREN.Core.Windows.Controls.ExtendedButton();
            this.tbPlay = new System.Windows.Forms.TrackBar();
            this.lblTotals = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbPlay)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.btnPlayPause, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tbPlay, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblTotals, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(1, 31);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(498, 68);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // btnPlayPause
            // 
            this.btnPlayPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPlayPause.IsGreenButton = true;
            this.btnPlayPause.Location = new System.Drawing.Point(20, 14);
            this.btnPlayPause.Margin = new System.Windows.Forms.Padding(0);
            this.btnPlayPause.Name = "btnPlayPause";
            this.tableLayoutPanel1.SetRowSpan(this.btnPlayPause, 2);
            this.btnPlayPause.Size = new System.Drawing.Size(40, 40);
            this.btnPlayPause.TabIndex = 0;
            this.btnPlayPause.UseVisualStyleBackColor = false;
            this.btnPlayPause.Click += new System.EventHandler(this.BtnPlayPause_Click);
            // 
            // tbPlay
            // 
            this.tbPlay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tbPlay.AutoSize = false;
            this.tbPlay.Location = new System.Drawing.Point(63, 20);
            this.tbPlay.Name = "tbPlay";
            this.tbPlay.Size = new System.Drawing.Size(412, 45);
            this.tbPlay.SmallChange = 5;
            this.tbPlay.TabIndex = 1;
            this.tbPlay.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.tbPlay.ValueChanged += new System.EventHandler(this.TbPlay_ValueChanged);
            // 
            // lblTotals
            // 
            this.lblTotals.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblTotals.AutoSize = true;
            this.lblTotals.Location = new System.Drawing.Point(262, 1);
            this.lblTotals.Name = "lblTotals";
            this.lblTotals.Size = new System.Drawing.Size(13, 14);
            this.lblTotals.TabIndex = 2;
            this.lblTotals.Text = "0";
            // 
            // dlgVirtualCameraController
            // 
            this.ClientSize = new System.Drawing.Size(500, 100);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "dlgVirtualCameraController";
            this.Text = "Virtual camera controller";
            this.TopMost = true;
            this.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbPlay)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
