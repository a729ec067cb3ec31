// Stand-in for the host's skinned base form (PriviZo.Windows.Forms), which can't be had here. It
// is a plain Form that runs the subclass's hooks once it loads, when ndResource has been set.
using System.Drawing;
using System.Windows.Forms;

namespace PriviZo.Windows.Forms
{
    public class ndGuiBaseForm : Form
    {
        protected ResourceInterface ndResource;

        private FormControlBox formControlBox = new FormControlBox();

        public ndGuiBaseForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// The margins of the skin's background around the client area.
        /// </summary>
        public Padding BackgroundSpliter { get; set; }

        public FormControlBox FormControlBox
        {
            get { return formControlBox; }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            InitControls();
            SetSkinInterface();
            SetInterface();
            base.OnLoad(e);
        }

        protected virtual void InitControls()
        {
        }

        protected virtual void SetSkinInterface()
        {
        }

        protected virtual void SetInterface()
        {
        }

        protected void SetBottomButtonSkin(ButtonBase button)
        {
            button.FlatStyle = FlatStyle.System;
        }

        protected void SetTitleButtonSkin(ButtonBase button)
        {
            button.FlatStyle = FlatStyle.System;
        }
    }

    /// <summary>
    /// The sizes of the skin's close and minimize boxes.
    /// </summary>
    public class FormControlBox
    {
        public Size CloseBoxSize { get; set; }
        public Size MinimizeBoxSize { get; set; }
    }
}
