namespace PriviZo.Functions.WebBackup
{
    partial class MergeForm
    {
        /// <summary>
        /// 必需的设计器变量。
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeForm));
            this.roundPanel1 = new GDIControlLib.Controls.RoundPanel();
            this.nd_btn_Move = new GDIControlLib.Controls.FadeButton();
            this.nd_pnl_Target = new PriviZo.Windows.Controls.ndPanel();
            this.lv_Target_Contact = new System.Windows.Forms.ListView();
            this.nd_pnl_TargetInfo = new PriviZo.Windows.Controls.ndPanel();
            this.lblTarget = new System.Windows.Forms.Label();
            this.lbl_Target_Name = new System.Windows.Forms.Label();
            this.pb_Target_Photo = new System.Windows.Forms.PictureBox();
            this.nd_pnl_Cmd = new PriviZo.Windows.Controls.ndPanel();
            this.nd_btn_Delete = new GDIControlLib.Controls.FadeButton();
            this.nd_btn_Restore = new GDIControlLib.Controls.FadeButton();
            this.nd_pnl_Source = new PriviZo.Windows.Controls.ndPanel();
            this.lv_Source_Contact = new System.Windows.Forms.ListView();
            this.nd_pnl_SourceInfo = new PriviZo.Windows.Controls.ndPanel();
            this.pb_Source_Photo = new PriviZo.Windows.Controls.ndPictureItem();
            this.lblSource = new System.Windows.Forms.Label();
            this.lbl_Source_Name = new System.Windows.Forms.Label();
            this.nd_btn_Cover = new GDIControlLib.Controls.FadeButton();
            this.nd_btn_Skip = new GDIControlLib.Controls.FadeButton();
            this.nd_btn_Add = new GDIControlLib.Controls.FadeButton();
            this.cbDoNotBother = new System.Windows.Forms.CheckBox();
            this.roundPanel1.SuspendLayout();
            this.nd_pnl_Target.SuspendLayout();
            this.nd_pnl_TargetInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_Target_Photo)).BeginInit();
            this.nd_pnl_Cmd.SuspendLayout();
            this.nd_pnl_Source.SuspendLayout();
            this.nd_pnl_SourceInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // roundPanel1
            // 
            this.roundPanel1.Controls.Add(this.nd_btn_Move);
            this.roundPanel1.Controls.Add(this.nd_pnl_Target);
            this.roundPanel1.Controls.Add(this.nd_pnl_Source);
            this.roundPanel1.Location = new System.Drawing.Point(10, 53);
            this.roundPanel1.Name = "roundPanel1";
            this.roundPanel1.Radius = 12;
            this.roundPanel1.Size = new System.Drawing.Size(781, 509);
            this.roundPanel1.TabIndex = 68;
            // 
            // nd_btn_Move
            // 
            this.nd_btn_Move.Location = new System.Drawing.Point(361, 236);
            this.nd_btn_Move.Name = "nd_btn_Move";
            this.nd_btn_Move.Size = new System.Drawing.Size(58, 23);
            this.nd_btn_Move.TabIndex = 72;
            this.nd_btn_Move.Text = ">>";
            this.nd_btn_Move.UseVisualStyleBackColor = true;
            this.nd_btn_Move.Click += new System.EventHandler(this.nd_btn_Move_Click);
            // 
            // nd_pnl_Target
            // 
            this.nd_pnl_Target.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.nd_pnl_Target.BackColor = System.Drawing.Color.Transparent;
            this.nd_pnl_Target.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nd_pnl_Target.Controls.Add(this.lv_Target_Contact);
            this.nd_pnl_Target.Controls.Add(this.nd_pnl_TargetInfo);
            this.nd_pnl_Target.Controls.Add(this.nd_pnl_Cmd);
            this.nd_pnl_Target.Location = new System.Drawing.Point(426, 8);
            this.nd_pnl_Target.Name = "nd_pnl_Target";
            this.nd_pnl_Target.ndBackgroundImage = null;
            this.nd_pnl_Target.ndSplit = "0,0,0,0";
            this.nd_pnl_Target.Size = new System.Drawing.Size(350, 492);
            this.nd_pnl_Target.SizeMode = PriviZo.Windows.Controls.ndPanel.ndSizeMode.AutoAdaption;
            this.nd_pnl_Target.TabIndex = 70;
            // 
            // lv_Target_Contact
            // 
            this.lv_Target_Contact.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lv_Target_Contact.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_Target_Contact.FullRowSelect = true;
            this.lv_Target_Contact.GridLines = true;
            this.lv_Target_Contact.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_Target_Contact.HideSelection = false;
            this.lv_Target_Contact.ImeMode = System.Windows.Forms.ImeMode.Hangul;
            this.lv_Target_Contact.Location = new System.Drawing.Point(0, 64);
            this.lv_Target_Contact.Margin = new System.Windows.Forms.Padding(0);
            this.lv_Target_Contact.Name = "lv_Target_Contact";
            this.lv_Target_Contact.Size = new System.Drawing.Size(348, 396);
            this.lv_Target_Contact.TabIndex = 3;
            this.lv_Target_Contact.UseCompatibleStateImageBehavior = false;
            this.lv_Target_Contact.View = System.Windows.Forms.View.Details;
            // 
            // nd_pnl_TargetInfo
            // 
            this.nd_pnl_TargetInfo.BackColor = System.Drawing.Color.Transparent;
            this.nd_pnl_TargetInfo.Controls.Add(this.lblTarget);
            this.nd_pnl_TargetInfo.Controls.Add(this.lbl_Target_Name);
            this.nd_pnl_TargetInfo.Controls.Add(this.pb_Target_Photo);
            this.nd_pnl_TargetInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.nd_pnl_TargetInfo.Location = new System.Drawing.Point(0, 0);
            this.nd_pnl_TargetInfo.Name = "nd_pnl_TargetInfo";
            this.nd_pnl_TargetInfo.ndBackgroundImage = null;
            this.nd_pnl_TargetInfo.ndSplit = "0,0,0,0";
            this.nd_pnl_TargetInfo.Size = new System.Drawing.Size(348, 64);
            this.nd_pnl_TargetInfo.SizeMode = PriviZo.Windows.Controls.ndPanel.ndSizeMode.AutoAdaption;
            this.nd_pnl_TargetInfo.TabIndex = 1;
            // 
            // lblTarget
            // 
            this.lblTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTarget.Location = new System.Drawing.Point(80, 36);
            this.lblTarget.Name = "lblTarget";
            this.lblTarget.Size = new System.Drawing.Size(249, 23);
            this.lblTarget.TabIndex = 3;
            this.lblTarget.Text = "#（目标数据）";
            this.lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_Target_Name
            // 
            this.lbl_Target_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_Target_Name.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_Target_Name.Location = new System.Drawing.Point(80, 8);
            this.lbl_Target_Name.Name = "lbl_Target_Name";
            this.lbl_Target_Name.Size = new System.Drawing.Size(249, 23);
            this.lbl_Target_Name.TabIndex = 2;
            this.lbl_Target_Name.Text = "#联络人";
            this.lbl_Target_Name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pb_Target_Photo
            // 
            this.pb_Target_Photo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_Target_Photo.Location = new System.Drawing.Point(0, 0);
            this.pb_Target_Photo.Margin = new System.Windows.Forms.Padding(0);
            this.pb_Target_Photo.Name = "pb_Target_Photo";
            this.pb_Target_Photo.Size = new System.Drawing.Size(64, 64);
            this.pb_Target_Photo.TabIndex = 1;
            this.pb_Target_Photo.TabStop = false;
            // 
            // nd_pnl_Cmd
            // 
            this.nd_pnl_Cmd.BackColor = System.Drawing.Color.Transparent;
            this.nd_pnl_Cmd.Controls.Add(this.nd_btn_Delete);
            this.nd_pnl_Cmd.Controls.Add(this.nd_btn_Restore);
            this.nd_pnl_Cmd.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.nd_pnl_Cmd.Location = new System.Drawing.Point(0, 460);
            this.nd_pnl_Cmd.Name = "nd_pnl_Cmd";
            this.nd_pnl_Cmd.ndBackgroundImage = null;
            this.nd_pnl_Cmd.ndSplit = "0,0,0,0";
            this.nd_pnl_Cmd.Size = new System.Drawing.Size(348, 30);
            this.nd_pnl_Cmd.SizeMode = PriviZo.Windows.Controls.ndPanel.ndSizeMode.AutoAdaption;
            this.nd_pnl_Cmd.TabIndex = 4;
            // 
            // nd_btn_Delete
            // 
            this.nd_btn_Delete.Location = new System.Drawing.Point(267, 2);
            this.nd_btn_Delete.Name = "nd_btn_Delete";
            this.nd_btn_Delete.Size = new System.Drawing.Size(73, 23);
            this.nd_btn_Delete.TabIndex = 72;
            this.nd_btn_Delete.Text = "#删除属性";
            this.nd_btn_Delete.UseVisualStyleBackColor = true;
            this.nd_btn_Delete.Click += new System.EventHandler(this.nd_btn_Delete_Click);
            // 
            // nd_btn_Restore
            // 
            this.nd_btn_Restore.Location = new System.Drawing.Point(190, 2);
            this.nd_btn_Restore.Name = "nd_btn_Restore";
            this.nd_btn_Restore.Size = new System.Drawing.Size(71, 23);
            this.nd_btn_Restore.TabIndex = 72;
            this.nd_btn_Restore.Text = "#还原";
            this.nd_btn_Restore.UseVisualStyleBackColor = true;
            this.nd_btn_Restore.Click += new System.EventHandler(this.nd_btn_Restore_Click);
            // 
            // nd_pnl_Source
            // 
            this.nd_pnl_Source.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.nd_pnl_Source.BackColor = System.Drawing.Color.Transparent;
            this.nd_pnl_Source.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nd_pnl_Source.Controls.Add(this.lv_Source_Contact);
            this.nd_pnl_Source.Controls.Add(this.nd_pnl_SourceInfo);
            this.nd_pnl_Source.Location = new System.Drawing.Point(5, 8);
            this.nd_pnl_Source.Name = "nd_pnl_Source";
            this.nd_pnl_Source.ndBackgroundImage = null;
            this.nd_pnl_Source.ndSplit = "0,0,0,0";
            this.nd_pnl_Source.Size = new System.Drawing.Size(350, 492);
            this.nd_pnl_Source.SizeMode = PriviZo.Windows.Controls.ndPanel.ndSizeMode.AutoAdaption;
            this.nd_pnl_Source.TabIndex = 69;
            // 
            // lv_Source_Contact
            // 
            this.lv_Source_Contact.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lv_Source_Contact.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lv_Source_Contact.FullRowSelect = true;
            this.lv_Source_Contact.GridLines = true;
            this.lv_Source_Contact.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lv_Source_Contact.HideSelection = false;
            this.lv_Source_Contact.ImeMode = System.Windows.Forms.ImeMode.Hangul;
            this.lv_Source_Contact.Location = new System.Drawing.Point(0, 64);
            this.lv_Source_Contact.Margin = new System.Windows.Forms.Padding(0);
            this.lv_Source_Contact.Name = "lv_Source_Contact";
            this.lv_Source_Contact.Size = new System.Drawing.Size(348, 426);
            this.lv_Source_Contact.TabIndex = 2;
            this.lv_Source_Contact.UseCompatibleStateImageBehavior = false;
            this.lv_Source_Contact.View = System.Windows.Forms.View.Details;
            // 
            // nd_pnl_SourceInfo
            // 
            this.nd_pnl_SourceInfo.BackColor = System.Drawing.Color.Transparent;
            this.nd_pnl_SourceInfo.Controls.Add(this.pb_Source_Photo);
            this.nd_pnl_SourceInfo.Controls.Add(this.lblSource);
            this.nd_pnl_SourceInfo.Controls.Add(this.lbl_Source_Name);
            this.nd_pnl_SourceInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.nd_pnl_SourceInfo.Location = new System.Drawing.Point(0, 0);
            this.nd_pnl_SourceInfo.Name = "nd_pnl_SourceInfo";
            this.nd_pnl_SourceInfo.ndBackgroundImage = null;
            this.nd_pnl_SourceInfo.ndSplit = "0,0,0,0";
            this.nd_pnl_SourceInfo.Size = new System.Drawing.Size(348, 64);
            this.nd_pnl_SourceInfo.SizeMode = PriviZo.Windows.Controls.ndPanel.ndSizeMode.AutoAdaption;
            this.nd_pnl_SourceInfo.TabIndex = 0;
            // 
            // pb_Source_Photo
            // 
            this.pb_Source_Photo.BackColor = System.Drawing.Color.White;
            this.pb_Source_Photo.BorderLine = false;
            this.pb_Source_Photo.Checked = false;
            this.pb_Source_Photo.ClickToCheck = true;
            this.pb_Source_Photo.Image = null;
            this.pb_Source_Photo.IsOnFocus = false;
            this.pb_Source_Photo.Location = new System.Drawing.Point(0, 0);
            this.pb_Source_Photo.Margin = new System.Windows.Forms.Padding(0);
            this.pb_Source_Photo.MouseEnterColor = System.Drawing.Color.Orange;
            this.pb_Source_Photo.Name = "pb_Source_Photo";
            this.pb_Source_Photo.PicBorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pb_Source_Photo.PictureImage = null;
            this.pb_Source_Photo.SelectedColor = System.Drawing.Color.FromArgb(((int)(((byte)(71)))), ((int)(((byte)(86)))), ((int)(((byte)(122)))));
            this.pb_Source_Photo.Size = new System.Drawing.Size(64, 64);
            this.pb_Source_Photo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
            this.pb_Source_Photo.TabIndex = 69;
            // 
            // lblSource
            // 
            this.lblSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSource.Location = new System.Drawing.Point(79, 36);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(249, 23);
            this.lblSource.TabIndex = 1;
            this.lblSource.Text = "#（源数据）";
            this.lblSource.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbl_Source_Name
            // 
            this.lbl_Source_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_Source_Name.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbl_Source_Name.Location = new System.Drawing.Point(79, 8);
            this.lbl_Source_Name.Name = "lbl_Source_Name";
            this.lbl_Source_Name.Size = new System.Drawing.Size(249, 23);
            this.lbl_Source_Name.TabIndex = 1;
            this.lbl_Source_Name.Text = "#联络人";
            this.lbl_Source_Name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nd_btn_Cover
            // 
            this.nd_btn_Cover.Location = new System.Drawing.Point(661, 566);
            this.nd_btn_Cover.Name = "nd_btn_Cover";
            this.nd_btn_Cover.Size = new System.Drawing.Size(58, 23);
            this.nd_btn_Cover.TabIndex = 72;
            this.nd_btn_Cover.Text = "#覆盖";
            this.nd_btn_Cover.UseVisualStyleBackColor = true;
            this.nd_btn_Cover.Click += new System.EventHandler(this.nd_btn_Cover_Click);
            // 
            // nd_btn_Skip
            // 
            this.nd_btn_Skip.Location = new System.Drawing.Point(725, 566);
            this.nd_btn_Skip.Name = "nd_btn_Skip";
            this.nd_btn_Skip.Size = new System.Drawing.Size(58, 23);
            this.nd_btn_Skip.TabIndex = 72;
            this.nd_btn_Skip.Text = "#跳过";
            this.nd_btn_Skip.UseVisualStyleBackColor = true;
            this.nd_btn_Skip.Click += new System.EventHandler(this.nd_btn_Skip_Click);
            // 
            // nd_btn_Add
            // 
            this.nd_btn_Add.Location = new System.Drawing.Point(596, 566);
            this.nd_btn_Add.Name = "nd_btn_Add";
            this.nd_btn_Add.Size = new System.Drawing.Size(58, 23);
            this.nd_btn_Add.TabIndex = 72;
            this.nd_btn_Add.Text = "#新增";
            this.nd_btn_Add.UseVisualStyleBackColor = true;
            this.nd_btn_Add.Click += new System.EventHandler(this.nd_btn_Add_Click);
            // 
            // cbDoNotBother
            // 
            this.cbDoNotBother.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDoNotBother.AutoSize = true;
            this.cbDoNotBother.BackColor = System.Drawing.Color.Transparent;
            this.cbDoNotBother.ForeColor = System.Drawing.Color.White;
            this.cbDoNotBother.Location = new System.Drawing.Point(46, 568);
            this.cbDoNotBother.Name = "cbDoNotBother";
            this.cbDoNotBother.Size = new System.Drawing.Size(78, 16);
            this.cbDoNotBother.TabIndex = 64;
            this.cbDoNotBother.Text = "#不再提示";
            this.cbDoNotBother.UseVisualStyleBackColor = false;
            // 
            // MergeForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = null;
            this.BackgroundSpliter = new System.Windows.Forms.Padding(10, 52, 10, 43);
            this.ClientSize = new System.Drawing.Size(800, 605);
            this.Controls.Add(this.nd_btn_Add);
            this.Controls.Add(this.nd_btn_Skip);
            this.Controls.Add(this.nd_btn_Cover);
            this.Controls.Add(this.roundPanel1);
            this.Controls.Add(this.cbDoNotBother);
            this.FormControlBox.CloseBoxSize = new System.Drawing.Size(36, 20);
            this.FormControlBox.MinimizeBoxSize = new System.Drawing.Size(35, 20);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(160, 115);
            this.Name = "MergeForm";
            this.roundPanel1.ResumeLayout(false);
            this.nd_pnl_Target.ResumeLayout(false);
            this.nd_pnl_TargetInfo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_Target_Photo)).EndInit();
            this.nd_pnl_Cmd.ResumeLayout(false);
            this.nd_pnl_Source.ResumeLayout(false);
            this.nd_pnl_SourceInfo.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox cbDoNotBother;
        private GDIControlLib.Controls.RoundPanel roundPanel1;
        private PriviZo.Windows.Controls.ndPanel nd_pnl_Target;
        private System.Windows.Forms.ListView lv_Target_Contact;
        private PriviZo.Windows.Controls.ndPanel nd_pnl_TargetInfo;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.Label lbl_Target_Name;
        private System.Windows.Forms.PictureBox pb_Target_Photo;
        private PriviZo.Windows.Controls.ndPanel nd_pnl_Cmd;
        private PriviZo.Windows.Controls.ndPanel nd_pnl_Source;
        private System.Windows.Forms.ListView lv_Source_Contact;
        private PriviZo.Windows.Controls.ndPanel nd_pnl_SourceInfo;
        private PriviZo.Windows.Controls.ndPictureItem pb_Source_Photo;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.Label lbl_Source_Name;
        private GDIControlLib.Controls.FadeButton nd_btn_Move;
        private GDIControlLib.Controls.FadeButton nd_btn_Delete;
        private GDIControlLib.Controls.FadeButton nd_btn_Restore;
        private GDIControlLib.Controls.FadeButton nd_btn_Cover;
        private GDIControlLib.Controls.FadeButton nd_btn_Skip;
        private GDIControlLib.Controls.FadeButton nd_btn_Add;
    }
}
