/*
 * Progress arguments passed to SyncSubProgress handlers: Step of Total items plus a message, with
 * two flags a handler can set, the inherited Cancel and Interrupt. In NoteSync's loops, Cancel
 * skips the current item, while Interrupt stops the loop and the steps after it.
 */
namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// ProgressEvent事件
    /// </summary>
    public class SyncProgressEventArgs : System.ComponentModel.CancelEventArgs
    {
        #region member
        private int step;
        private int total;
        private string text;
        private bool interrupt;
        #endregion

        #region 建構子
        /// <summary>
        /// 建構子
        /// </summary>
        public SyncProgressEventArgs()
            : this(0, 0, string.Empty)
        {
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public SyncProgressEventArgs(int step, int total, string text)
            : this(step, total, text, false)
        {
        }

        public SyncProgressEventArgs(int step, int total, string text, bool interrupt)
        {
            this.step = step;
            this.total = total;
            this.text = text;
            // Cancel comes from the CancelEventArgs base, so it is cleared here rather than taken
            // as a parameter.
            this.Cancel = false;
            this.interrupt = interrupt;
        }
        #endregion

        #region 步驟
        /// <summary>
        /// NoteSync raises this by one per row while Total holds the row count.
        /// </summary>
        public int Step
        {
            get { return step; }
            set { this.step = value; }
        }
        #endregion

        #region 總數
        /// <summary>
        /// 總數
        /// </summary>
        public int Total
        {
            get { return total; }
            set { total = value; }
        }
        #endregion

        #region 提示訊息
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        #endregion

        #region Interrupt
        /// <summary>
        /// Set by a handler to end the whole run, whereas Cancel skips only one item.
        /// </summary>
        public bool Interrupt
        {
            get { return interrupt; }
            set { interrupt = value; }
        }
        #endregion
    }
}
