namespace PriviZo.Functions.WebBackup
{
    partial class SelectForm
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
            this.pnlMain = new GDIControlLib.Controls.RoundPanel();
            this.clbItems = new System.Windows.Forms.CheckedListBox();
            this.btnAddPath = new GDIControlLib.Controls.FadeButton();
            this.lblMain = new System.Windows.Forms.Label();
            this.pgbMain = new PriviZo.Windows.Controls.ndProgressBar();
            this.lblSub = new System.Windows.Forms.Label();
            this.pgbSub = new PriviZo.Windows.Controls.ndProgressBar();
            this.btnBackup = new GDIControlLib.Controls.FadeButton();
            this.btnRestore = new GDIControlLib.Controls.FadeButton();
            this.btnClose = new GDIControlLib.Controls.FadeButton();
            this.pnlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMain
            // 
            this.pnlMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMain.Controls.Add(this.clbItems);
            this.pnlMain.Controls.Add(this.btnAddPath);
            this.pnlMain.Controls.Add(this.lblMain);
            this.pnlMain.Controls.Add(this.pgbMain);
            this.pnlMain.Controls.Add(this.lblSub);
            this.pnlMain.Controls.Add(this.pgbSub);
            this.pnlMain.Location = new System.Drawing.Point(10, 53);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Radius = 12;
            this.pnlMain.Size = new System.Drawing.Size(460, 380);
            this.pnlMain.TabIndex = 0;
            // 
            // clbItems
            // 
            this.clbItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.clbItems.CheckOnClick = true;
            this.clbItems.Location = new System.Drawing.Point(7, 5);
            this.clbItems.Name = "clbItems";
            this.clbItems.Size = new System.Drawing.Size(446, 230);
            this.clbItems.TabIndex = 1;
            // 
            // btnAddPath
            // 
            this.btnAddPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddPath.Location = new System.Drawing.Point(323, 240);
            this.btnAddPath.Name = "btnAddPath";
            this.btnAddPath.Size = new System.Drawing.Size(130, 23);
            this.btnAddPath.TabIndex = 2;
            this.btnAddPath.Text = "#添加文件";
            this.btnAddPath.UseVisualStyleBackColor = true;
            this.btnAddPath.Click += new System.EventHandler(this.btnAddPath_Click);
            // 
            // lblMain
            // 
            this.lblMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMain.AutoEllipsis = true;
            this.lblMain.Location = new System.Drawing.Point(7, 270);
            this.lblMain.Name = "lblMain";
            this.lblMain.Size = new System.Drawing.Size(446, 20);
            this.lblMain.TabIndex = 3;
            this.lblMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pgbMain
            // 
            this.pgbMain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgbMain.BackColor = System.Drawing.Color.Transparent;
            this.pgbMain.Location = new System.Drawing.Point(7, 292);
            this.pgbMain.Maximum = ((long)(100));
            this.pgbMain.Minimum = ((long)(0));
            this.pgbMain.Name = "pgbMain";
            this.pgbMain.Size = new System.Drawing.Size(446, 17);
            this.pgbMain.StateText = "";
            this.pgbMain.StateTextTextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pgbMain.TabIndex = 4;
            this.pgbMain.Value = ((long)(0));
            // 
            // lblSub
            // 
            this.lblSub.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSub.AutoEllipsis = true;
            this.lblSub.Location = new System.Drawing.Point(7, 318);
            this.lblSub.Name = "lblSub";
            this.lblSub.Size = new System.Drawing.Size(446, 20);
            this.lblSub.TabIndex = 5;
            this.lblSub.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pgbSub
            // 
            this.pgbSub.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgbSub.BackColor = System.Drawing.Color.Transparent;
            this.pgbSub.Location = new System.Drawing.Point(7, 340);
            this.pgbSub.Maximum = ((long)(100));
            this.pgbSub.Minimum = ((long)(0));
            this.pgbSub.Name = "pgbSub";
            this.pgbSub.Size = new System.Drawing.Size(446, 17);
            this.pgbSub.StateText = "";
            this.pgbSub.StateTextTextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.pgbSub.TabIndex = 6;
            this.pgbSub.Value = ((long)(0));
            // 
            // btnBackup
            // 
            this.btnBackup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBackup.Location = new System.Drawing.Point(234, 437);
            this.btnBackup.Name = "btnBackup";
            this.btnBackup.Size = new System.Drawing.Size(75, 23);
            this.btnBackup.TabIndex = 7;
            this.btnBackup.Text = "#备份";
            this.btnBackup.UseVisualStyleBackColor = true;
            this.btnBackup.Click += new System.EventHandler(this.btnBackup_Click);
            // 
            // btnRestore
            // 
            this.btnRestore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRestore.Location = new System.Drawing.Point(315, 437);
            this.btnRestore.Name = "btnRestore";
            this.btnRestore.Size = new System.Drawing.Size(75, 23);
            this.btnRestore.TabIndex = 8;
            this.btnRestore.Text = "#还原";
            this.btnRestore.UseVisualStyleBackColor = true;
            this.btnRestore.Click += new System.EventHandler(this.btnRestore_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(396, 437);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "#关闭";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // SelectForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BackgroundSpliter = new System.Windows.Forms.Padding(10, 52, 10, 43);
            this.ClientSize = new System.Drawing.Size(480, 470);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnRestore);
            this.Controls.Add(this.btnBackup);
            this.Controls.Add(this.pnlMain);
            this.FormControlBox.CloseBoxSize = new System.Drawing.Size(36, 20);
            this.FormControlBox.MinimizeBoxSize = new System.Drawing.Size(35, 20);
            this.MinimumSize = new System.Drawing.Size(160, 115);
            this.Name = "SelectForm";
            this.Text = "#备份与还原";
            this.pnlMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private GDIControlLib.Controls.RoundPanel pnlMain;
        private System.Windows.Forms.CheckedListBox clbItems;
        private GDIControlLib.Controls.FadeButton btnAddPath;
        private System.Windows.Forms.Label lblMain;
        private PriviZo.Windows.Controls.ndProgressBar pgbMain;
        private System.Windows.Forms.Label lblSub;
        private PriviZo.Windows.Controls.ndProgressBar pgbSub;
        private GDIControlLib.Controls.FadeButton btnBackup;
        private GDIControlLib.Controls.FadeButton btnRestore;
        private GDIControlLib.Controls.FadeButton btnClose;
    }
}
