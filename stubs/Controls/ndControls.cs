// Stand-ins for the host's skinned controls (PriviZo.Windows.Controls), which can't be had here:
// plain WinForms controls with the members the plug-in's designers set.
using System.Drawing;
using System.Windows.Forms;

namespace PriviZo.Windows.Controls
{
    /// <summary>
    /// A progress bar with a long range that draws its value and a state text.
    /// </summary>
    public class ndProgressBar : Control
    {
        private long maximum = 100;
        private long minimum;
        private long value;
        private string stateText = string.Empty;

        public ndProgressBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            DoubleBuffered = true;
        }

        public long Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        public long Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public long Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        public string StateText
        {
            get { return stateText; }
            set { stateText = value; Invalidate(); }
        }

        public ContentAlignment StateTextTextAlign { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            long range = maximum - minimum;
            int width = range <= 0 ? 0 : (int)(Width * (value - minimum) / range);
            e.Graphics.FillRectangle(Brushes.SteelBlue, 0, 0, width, Height);
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, stateText, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    public class ndPanel : Panel
    {
        public enum ndSizeMode
        {
            Normal,
            AutoAdaption
        }

        public Image ndBackgroundImage
        {
            get { return BackgroundImage; }
            set { BackgroundImage = value; }
        }

        /// <summary>
        /// The skin's split margins, "left,top,right,bottom".
        /// </summary>
        public string ndSplit { get; set; }

        public ndSizeMode SizeMode { get; set; }
    }

    /// <summary>
    /// A picture that can be checked; it draws its picture and a frame when checked.
    /// </summary>
    public class ndPictureItem : UserControl
    {
        private bool isChecked;
        private Image pictureImage;

        public ndPictureItem()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            DoubleBuffered = true;
        }

        public bool BorderLine { get; set; }
        public bool ClickToCheck { get; set; }
        public Image Image { get; set; }
        public bool IsOnFocus { get; set; }
        public Color MouseEnterColor { get; set; }
        public BorderStyle PicBorderStyle { get; set; }
        public Color SelectedColor { get; set; }
        public PictureBoxSizeMode SizeMode { get; set; }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; Invalidate(); }
        }

        /// <summary>
        /// The picture shown, which is also the control's Image.
        /// </summary>
        public Image PictureImage
        {
            get { return pictureImage; }
            set { pictureImage = value; Image = value; Invalidate(); }
        }

        protected override void OnClick(System.EventArgs e)
        {
            if (ClickToCheck)
            {
                Checked = !Checked;
            }
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (pictureImage != null)
            {
                e.Graphics.DrawImage(pictureImage, 2, 2, Width - 4, Height - 4);
            }
            if (isChecked)
            {
                using (Pen pen = new Pen(SelectedColor.IsEmpty ? Color.Orange : SelectedColor, 2))
                {
                    e.Graphics.DrawRectangle(pen, 1, 1, Width - 2, Height - 2);
                }
            }
        }
    }
}
