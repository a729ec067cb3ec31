namespace PriviZo.Functions.WebBackup
{
    partial class iPhoneBrowser
    {
        /// <summary>
        /// 设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iPhoneBrowser));
            this.tvwPhone = new System.Windows.Forms.TreeView();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.txt_Path = new System.Windows.Forms.TextBox();
            this.roundPanel1 = new GDIControlLib.Controls.RoundPanel();
            this.btn_Ok = new GDIControlLib.Controls.FadeButton();
            this.btn_exit = new GDIControlLib.Controls.FadeButton();
            this.roundPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvwPhone
            // 
            this.tvwPhone.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tvwPhone.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tvwPhone.ImageIndex = 0;
            this.tvwPhone.ImageList = this.imgList;
            this.tvwPhone.Location = new System.Drawing.Point(7, 5);
            this.tvwPhone.Name = "tvwPhone";
            this.tvwPhone.SelectedImageIndex = 0;
            this.tvwPhone.Size = new System.Drawing.Size(341, 352);
            this.tvwPhone.TabIndex = 18;
            this.tvwPhone.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwPhone_AfterExpand);
            this.tvwPhone.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwPhone_AfterSelect);
            // 
            // imgList
            // 
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "iphone");
            this.imgList.Images.SetKeyName(1, "FolderClose");
            this.imgList.Images.SetKeyName(2, "FolderOpen");
            this.imgList.Images.SetKeyName(3, "files");
            // 
            // txt_Path
            // 
            this.txt_Path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txt_Path.BackColor = System.Drawing.SystemColors.Info;
            this.txt_Path.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_Path.ImeMode = System.Windows.Forms.ImeMode.On;
            this.txt_Path.Location = new System.Drawing.Point(7, 360);
            this.txt_Path.Name = "txt_Path";
            this.txt_Path.ReadOnly = true;
            this.txt_Path.Size = new System.Drawing.Size(341, 21);
            this.txt_Path.TabIndex = 20;
            this.txt_Path.TextChanged += new System.EventHandler(this.txt_Path_TextChanged);
            // 
            // roundPanel1
            // 
            this.roundPanel1.Controls.Add(this.tvwPhone);
            this.roundPanel1.Controls.Add(this.txt_Path);
            this.roundPanel1.Location = new System.Drawing.Point(10, 53);
            this.roundPanel1.Name = "roundPanel1";
            this.roundPanel1.Radius = 12;
            this.roundPanel1.Size = new System.Drawing.Size(354, 385);
            this.roundPanel1.TabIndex = 21;
            // 
            // btn_Ok
            // 
            this.btn_Ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Ok.Location = new System.Drawing.Point(207, 441);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 22;
            this.btn_Ok.Text = "#确定";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // btn_exit
            // 
            this.btn_exit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_exit.Location = new System.Drawing.Point(286, 441);
            this.btn_exit.Name = "btn_exit";
            this.btn_exit.Size = new System.Drawing.Size(75, 23);
            this.btn_exit.TabIndex = 23;
            this.btn_exit.Text = "#关闭";
            this.btn_exit.UseVisualStyleBackColor = true;
            this.btn_exit.Click += new System.EventHandler(this.btn_exit_Click);
            // 
            // iPhoneBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.BackgroundSpliter = new System.Windows.Forms.Padding(10, 52, 10, 43);
            this.ClientSize = new System.Drawing.Size(373, 480);
            this.Controls.Add(this.btn_exit);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.roundPanel1);
            this.FormControlBox.CloseBoxSize = new System.Drawing.Size(36, 20);
            this.FormControlBox.MinimizeBoxSize = new System.Drawing.Size(35, 20);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(160, 115);
            this.Name = "iPhoneBrowser";
            this.Text = "#iPhone文件浏览";
            this.roundPanel1.ResumeLayout(false);
            this.roundPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.TreeView tvwPhone;
        internal System.Windows.Forms.TextBox txt_Path;
        internal System.Windows.Forms.ImageList imgList;
        private GDIControlLib.Controls.RoundPanel roundPanel1;
        private GDIControlLib.Controls.FadeButton btn_Ok;
        private GDIControlLib.Controls.FadeButton btn_exit;
    }
}
