/*
 * Carries the outcome of a sync run to SyncCompleted handlers: a text label, a cancel flag and the
 * last exception. NoteSync builds it with the text "note" and sets LastErr when it catches an
 * exception.
 */
using System;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// SyncCompleted事件
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        private string text;
        private bool isCancel;
        private Exception lastErr;

        /// <summary>
        /// 建構子
        /// </summary>
        public SyncCompletedEventArgs()
            : this(false)
        {
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public SyncCompletedEventArgs(string text)
            : this(text, false, null)
        {
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public SyncCompletedEventArgs(bool cancel)
            : this(string.Empty, cancel, null)
        {
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public SyncCompletedEventArgs(string text, bool cancel, Exception ex)
        {
            // Every other constructor ends here. The parameterless one gives an empty text, no
            // cancel and no error.
            this.text = text;
            isCancel = cancel;
            lastErr = ex;
        }

        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// 是否Cancel處理
        /// </summary>
        public bool IsCancel
        {
            get { return isCancel; }
            set { isCancel = value; }
        }

        /// <summary>
        /// LastErr
        /// </summary>
        public Exception LastErr
        {
            // Null unless the run caught an exception.
            get { return lastErr; }
            set { lastErr = value; }
        }
    }
}
