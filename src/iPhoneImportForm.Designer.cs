namespace PriviZo.Functions.WebBackup
{
    partial class iPhoneImportForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iPhoneImportForm));
            this.pnl_Step_1 = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pic_iPhone1 = new System.Windows.Forms.PictureBox();
            this.pnl_Step_2 = new System.Windows.Forms.Panel();
            this.lblMain = new System.Windows.Forms.Label();
            this.pgbMain = new PriviZo.Windows.Controls.ndProgressBar();
            this.lblSub = new System.Windows.Forms.Label();
            this.pgbSub = new PriviZo.Windows.Controls.ndProgressBar();
            this.pnlMain = new GDIControlLib.Controls.RoundPanel();
            this.btnNext = new GDIControlLib.Controls.FadeButton();
            this.nd_btn_Cancel = new GDIControlLib.Controls.FadeButton();
            this.pnl_Step_1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_iPhone1)).BeginInit();
            this.pnl_Step_2.SuspendLayout();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Step_1
            // 
            this.pnl_Step_1.BackColor = System.Drawing.Color.Transparent;
            this.pnl_Step_1.Controls.Add(this.lblStatus);
            this.pnl_Step_1.Controls.Add(this.lblMessage);
            this.pnl_Step_1.Controls.Add(this.pic_iPhone1);
            this.pnl_Step_1.Location = new System.Drawing.Point(19, 23);
            this.pnl_Step_1.Margin = new System.Windows.Forms.Padding(0);
            this.pnl_Step_1.Name = "pnl_Step_1";
            this.pnl_Step_1.Size = new System.Drawing.Size(500, 420);
            this.pnl_Step_1.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(253, 300);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(47, 12);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "#未连接";
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblMessage.Location = new System.Drawing.Point(249, 214);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(180, 58);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "#请连接您的iPhone";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pic_iPhone1
            // 
            this.pic_iPhone1.Image = global::PriviZo.Functions.WebBackup.Properties.Resources.disconnected;
            this.pic_iPhone1.Location = new System.Drawing.Point(80, 110);
            this.pic_iPhone1.Name = "pic_iPhone1";
            this.pic_iPhone1.Size = new System.Drawing.Size(86, 289);
            this.pic_iPhone1.TabIndex = 0;
            this.pic_iPhone1.TabStop = false;
            // 
            // pnl_Step_2
            // 
            this.pnl_Step_2.BackColor = System.Drawing.Color.Transparent;
            this.pnl_Step_2.Controls.Add(this.lblMain);
            this.pnl_Step_2.Controls.Add(this.pgbMain);
            this.pnl_Step_2.Controls.Add(this.lblSub);
            this.pnl_Step_2.Controls.Add(this.pgbSub);
            this.pnl_Step_2.Location = new System.Drawing.Point(543, 23);
            this.pnl_Step_2.Margin = new System.Windows.Forms.Padding(0);
            this.pnl_Step_2.Name = "pnl_Step_2";
            this.pnl_Step_2.Size = new System.Drawing.Size(500, 420);
            this.pnl_Step_2.TabIndex = 3;
            // 
            // lblMain
            // 
            this.lblMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMain.AutoEllipsis = true;
            this.lblMain.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblMain.Location = new System.Drawing.Point(65, 263);
            this.lblMain.Name = "lblMain";
            this.lblMain.Size = new System.Drawing.Size(386, 23);
            this.lblMain.TabIndex = 8;
            this.lblMain.Text = "#总进度...";
            this.lblMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pgbMain
            // 
            this.pgbMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgbMain.BackColor = System.Drawing.Color.Transparent;
            this.pgbMain.Location = new System.Drawing.Point(65, 289);
            this.pgbMain.Maximum = ((long)(100));
            this.pgbMain.Minimum = ((long)(0));
            this.pgbMain.Name = "pgbMain";
            this.pgbMain.Size = new System.Drawing.Size(386, 17);
            this.pgbMain.StateText = "";
            this.pgbMain.StateTextTextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pgbMain.TabIndex = 7;
            this.pgbMain.Value = ((long)(0));
            // 
            // lblSub
            // 
            this.lblSub.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSub.AutoEllipsis = true;
            this.lblSub.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSub.Location = new System.Drawing.Point(67, 188);
            this.lblSub.Name = "lblSub";
            this.lblSub.Size = new System.Drawing.Size(386, 23);
            this.lblSub.TabIndex = 6;
            this.lblSub.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pgbSub
            // 
            this.pgbSub.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgbSub.BackColor = System.Drawing.Color.Transparent;
            this.pgbSub.Location = new System.Drawing.Point(67, 214);
            this.pgbSub.Maximum = ((long)(100));
            this.pgbSub.Minimum = ((long)(0));
            this.pgbSub.Name = "pgbSub";
            this.pgbSub.Size = new System.Drawing.Size(386, 17);
            this.pgbSub.StateText = "";
            this.pgbSub.StateTextTextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pgbSub.TabIndex = 5;
            this.pgbSub.Value = ((long)(0));
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.pnl_Step_1);
            this.pnlMain.Controls.Add(this.pnl_Step_2);
            this.pnlMain.Location = new System.Drawing.Point(11, 52);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(1066, 482);
            this.pnlMain.TabIndex = 12;
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(909, 538);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 13;
            this.btnNext.Text = "#下一步";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // nd_btn_Cancel
            // 
            this.nd_btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nd_btn_Cancel.Location = new System.Drawing.Point(990, 538);
            this.nd_btn_Cancel.Name = "nd_btn_Cancel";
            this.nd_btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.nd_btn_Cancel.TabIndex = 13;
            this.nd_btn_Cancel.Text = "#取消";
            this.nd_btn_Cancel.UseVisualStyleBackColor = true;
            this.nd_btn_Cancel.Click += new System.EventHandler(this.nd_btn_Cancel_Click);
            // 
            // iPhoneImportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.BackgroundSpliter = new System.Windows.Forms.Padding(10, 52, 10, 43);
            this.ClientSize = new System.Drawing.Size(1088, 577);
            this.Controls.Add(this.nd_btn_Cancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.pnlMain);
            this.FormControlBox.CloseBoxSize = new System.Drawing.Size(36, 20);
            this.FormControlBox.MinimizeBoxSize = new System.Drawing.Size(35, 20);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(160, 115);
            this.Name = "iPhoneImportForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.iPhoneImportForm_FormClosing);
            this.pnl_Step_1.ResumeLayout(false);
            this.pnl_Step_1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_iPhone1)).EndInit();
            this.pnl_Step_2.ResumeLayout(false);
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnl_Step_1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox pic_iPhone1;
        private System.Windows.Forms.Panel pnl_Step_2;
        private System.Windows.Forms.Label lblMain;
        private PriviZo.Windows.Controls.ndProgressBar pgbMain;
        private System.Windows.Forms.Label lblSub;
        private PriviZo.Windows.Controls.ndProgressBar pgbSub;
        private GDIControlLib.Controls.RoundPanel pnlMain;
        private GDIControlLib.Controls.FadeButton btnNext;
        private GDIControlLib.Controls.FadeButton nd_btn_Cancel;
    }
}
