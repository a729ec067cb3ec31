/*
 * Runs a two-step modal dialog that imports extracted backup data onto an iPhone. Step 1 waits for
 * the device to connect, and Next switches to step 2 and calls InitSyncManager. InitSyncManager
 * turns each subfolder of ndFolder into a sync item, runs SyncManager.Import, restarts the device,
 * reports the outcome and closes the form. SyncManager events drive the two progress bars. The
 * isCancel and isImporting flags let the Cancel button and the window close stop a running import.
 * The extracted folder is removed on a cancel from step 1 or when SyncManager reports completion.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using System.Xml.XPath;


using PriviZo.Windows.Forms;
using PriviZo.Mobile.iPhone;
using PriviZo.Functions.WebBackup.Properties;

namespace PriviZo.Functions.WebBackup
{
    public partial class iPhoneImportForm : ndGuiBaseForm
    {
        /// <summary>
        /// Root of the data to import; each immediate subfolder is one data category, and the whole
        /// folder is deleted after import or on cancel at step 1.
        /// </summary>
        private string ndFolder = string.Empty;

        /// <summary>
        /// Current wizard step, 1 or 2; SwitchViewPanel shows the matching panel and ignores any
        /// other value.
        /// </summary>
        private int mintStep = 1;
        // Set while InitSyncManager runs the import; FormClosing then holds the form open.
        private bool isImporting = false;
        private SyncManager ndSync;
        private iPhoneInterface ndMobile;
        /// <summary>
        /// Signature used to marshal connection events onto the UI thread.
        /// </summary>
        private delegate void iPhone_ConnectDelegate(object sender, NotificationMessage args);
        /// <summary>
        /// Private, so the form can only be created through the static ShowDialog.
        /// </summary>
        private iPhoneImportForm(string tmpFolder, iPhoneInterface device, ResourceInterface resource)
        {
            InitializeComponent();

            ndMobile = device;
            ndResource = resource;
            ndFolder = tmpFolder;

            // Replaces the designer's client size; both step panels fill the main panel, and only
            // visibility tells them apart.
            ClientSize = new Size(800, 600);
            pnl_Step_1.Dock = DockStyle.Fill;
            pnl_Step_2.Dock = DockStyle.Fill;

            // Removing before adding keeps at most one subscription of each handler, here and for
            // the SyncManager events below.
            ndMobile.ConnectEvent -= new iPhoneConnectEventHandler(iPhoneConnectedEvent);
            ndMobile.ConnectEvent += new iPhoneConnectEventHandler(iPhoneConnectedEvent);

            ndSync = new SyncManager(resource);
            ndSync.SyncSubProgress -= new EventHandler<SyncProgressEventArgs>(ImportSubProgress);
            ndSync.SyncSubProgress += new EventHandler<SyncProgressEventArgs>(ImportSubProgress);
            ndSync.SyncMainProgress -= new EventHandler<SyncProgressEventArgs>(ImportMainProgress);
            ndSync.SyncMainProgress += new EventHandler<SyncProgressEventArgs>(ImportMainProgress);
            ndSync.SyncMainCompleted -= new EventHandler<SyncCompletedEventArgs>(ImportCompleted);
            ndSync.SyncMainCompleted += new EventHandler<SyncCompletedEventArgs>(ImportCompleted);

            // Without a connected device Next starts disabled; iPhoneConnect enables it once the
            // device connects.
            if (ndMobile != null && ndMobile.IsConnected)
                pic_iPhone1.Image = Resources.connected;
            else
                btnNext.Enabled = false;

            // mintStep is still 1 here, so step 1 is shown.
            SwitchViewPanel();
        }

        protected override void SetSkinInterface()
        {
            base.SetSkinInterface();
            SetBottomButtonSkin(btnNext);
            SetBottomButtonSkin(nd_btn_Cancel);
        }

        protected override void SetInterface()
        {
            base.SetInterface();
            this.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportToiPhone");
            btnNext.Text = ndResource.Language.GetString("iPhoneSyncGuide.Button.Next");
            nd_btn_Cancel.Text = ndResource.Language.GetString("Common.Button.Cancel");

            // Sets the same texts iPhoneConnect sets, so the first view matches what later
            // connection events show.
            if (ndMobile.IsConnected)
            {
                lblMessage.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.ConnectToiPhone");
                lblStatus.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.Connected");
            }
            else
            {
                lblMessage.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.PleaseConnectiPhone");
                lblStatus.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.Disconnect");
            }
        }

        /// <summary>
        /// While the import runs, closing the window only stops it, as Cancel does, and the form
        /// closes once InitSyncManager returns. Otherwise a cancel from step 1 sets DialogResult
        /// to Cancel, so the extracted folder is removed here. After an import, ImportCompleted
        /// removes it. Delete errors are ignored, so they never keep the form open.
        /// </summary>
        private void iPhoneImportForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the close and raising isCancel lets the progress handlers stop the
            // import; InitSyncManager clears isImporting before its own Close, so that close goes
            // through.
            if (isImporting)
            {
                e.Cancel = true;
                nd_btn_Cancel.Enabled = false;
                isCancel = true;
                return;
            }

            if (DialogResult == DialogResult.Cancel)
            {
                try
                {
                    //删除备份垃圾
                    if (Directory.Exists(ndFolder))
                        Directory.Delete(ndFolder, true);
                }
                catch (Exception) { }
            }
        }

        private void SwitchViewPanel()
        {
            switch (mintStep)
            {
                case 1:
                    pnl_Step_1.Visible = true;
                    pnl_Step_2.Visible = false;
                    break;
                case 2:
                    // Entering step 2 disables Next; iPhoneConnect calls this after enabling Next,
                    // so during step 2 a reconnect leaves it disabled.
                    btnNext.Enabled = false;
                    pnl_Step_1.Visible = false;
                    pnl_Step_2.Visible = true;
                    break;
            }
        }

        private void InitSyncManager()
        {
            // Set first so that closing the window during the import becomes a cancel.
            isImporting = true;
            try
            {
                // Cleared so items from an earlier run are not repeated.
                ndSync.SyncList.Clear();

                foreach (string folder in Directory.GetDirectories(ndFolder))
                {
                    string folderName = Path.GetFileName(folder);
                    // Folder names map to sync classes by exact, case-sensitive match; any other
                    // name becomes a CustomSync.
                    switch (folderName)
                    {
                        case "ItemContact":
                            ndSync.SyncList.Add(new ContactSync(ndMobile, ndResource, folder));
                            break;
                        case "ItemSMS":
                            ndSync.SyncList.Add(new SMSSync(ndMobile, ndResource, folder));
                            break;
                        case "ItemCallHistory":
                            ndSync.SyncList.Add(new CallHistorySync(ndMobile, ndResource, folder));
                            break;
                        case "ItemNote":
                            ndSync.SyncList.Add(new NoteSync(ndMobile, ndResource, folder));
                            break;
                        case "ItemBook":
                            ndSync.SyncList.Add(new BooksSync(ndMobile, ndResource, folder));
                            break;
                        case "ItemCalendar":
                            ndSync.SyncList.Add(new CalendarSync(ndMobile, ndResource, folder));
                            break;

                        default:
                            ndSync.SyncList.Add(new CustomSync(ndMobile, ndResource, folder));
                            break;
                    }
                }

                //导入数据
                ndSync.Import();

                // Runs only when Import returns normally, whether or not the import was cancelled.
                ndMobile.Restart();


                // Success shows only when not cancelled and still connected; a lost connection
                // shows the failure message; a cancel with the device connected shows nothing.
                if (!isCancel && ndMobile.IsConnected)
                {
                    MessageBox.Show(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportSuccess"),
                    ndResource.Language.GetString("iPhoneSyncGuide.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (!ndMobile.IsConnected)
                    MessageBox.Show(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportFail"),
                       ndResource.Language.GetString("iPhoneSyncGuide.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch
            {
                // Any exception from the folder scan, the import or the restart shows the failure
                // message.
                MessageBox.Show(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportFail"),
                  ndResource.Language.GetString("iPhoneSyncGuide.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            finally
            {
                // Cleared before Close; otherwise FormClosing would cancel this close.
                isImporting = false;
                Close();
            }
        }
        private void DoNext()
        {
            // Returns without importing when there is no connected device.
            if (ndMobile == null || !ndMobile.IsConnected)
                return;

            InitSyncManager();
        }

        #region 数据导出相关事件

        //设备连接处理
        private void iPhoneConnect(object sender, NotificationMessage args)
        {
            if (args.Message == ConnectNotificationMessage.Connected)
            {
                lblMessage.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.ConnectToiPhone");
                lblStatus.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.Connected");
                pic_iPhone1.Image = Resources.connected;
                btnNext.Enabled = true;

                // At step 1 this keeps step 1 shown; at step 2 it disables Next again.
                SwitchViewPanel();
            }
            else
            {
                btnNext.Enabled = false;
                lblMessage.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.PleaseConnectiPhone");
                lblStatus.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.Disconnect");
                pic_iPhone1.Image = Resources.disconnected;
            }
        }

        private void iPhoneConnectedEvent(object sender, NotificationMessage args)
        {
            // Connection events may arrive off the UI thread; Invoke runs iPhoneConnect on it and
            // waits until it finishes.
            if (this.InvokeRequired)
            {
                this.Invoke(new iPhone_ConnectDelegate(iPhoneConnect), new object[] { sender, args });
            }
            else
                iPhoneConnect(sender, args);
        }

        /// <summary>
        /// Set by Cancel at step 2 or by closing the window during import, and read by both
        /// progress handlers and InitSyncManager; nothing resets it.
        /// </summary>
        private bool isCancel = false;
        private void ImportSubProgress(object sender, SyncProgressEventArgs args)
        {
            if (isCancel)
            {
                lblSub.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.CancelImport");
                // On cancel the bar is left as it is and Interrupt is set on the event args.
                args.Interrupt = true;
            }
            else
            {
                pgbSub.Maximum = 100;
                // Percent of the current item, e.g. Step 3 of Total 12 gives 25; a Total of 0
                // divides by 1 instead.
                pgbSub.Value = 100 * args.Step / (args.Total == 0 ? 1 : args.Total);
                lblSub.Text = args.Text;
            }
            // Lets pending window messages, such as clicks and repaints, be handled between
            // progress events.
            Application.DoEvents();
        }

        private void ImportMainProgress(object sender, SyncProgressEventArgs args)
        {
            pgbMain.Maximum = 100;
            pgbMain.Value = 100 * args.Step / (args.Total == 0 ? 1 : args.Total);
            lblMain.Text = args.Text;
            Application.DoEvents();

            // Cancel on the main args is set both for a user cancel and for a lost connection.
            if (isCancel)
                args.Cancel = true;

            if (!ndMobile.IsConnected)
            {
                args.Cancel = true;
                MessageBox.Show(ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportDataBreak"),
                        ndResource.Language.GetString("iPhoneSyncGuide.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Handles SyncMainCompleted by deleting the extracted folder; delete errors are ignored.
        /// </summary>
        private void ImportCompleted(object sender, SyncCompletedEventArgs args)
        {
            try
            {
                if (Directory.Exists(ndFolder))
                    Directory.Delete(ndFolder, true);
            }
            catch (Exception) { }
        }

        #endregion

        #region 控件事件响应

        private void btnNext_Click(object sender, EventArgs e)
        {
            // The step is set before DoNext, so the progress panel shows and Next is disabled
            // before the import starts.
            mintStep = 2;
            SwitchViewPanel();

            DoNext();
        }

        private void nd_btn_Cancel_Click(object sender, EventArgs e)
        {
            // At step 2 Cancel only raises the flag for the progress handlers and disables itself.
            if (mintStep == 2)
            {
                nd_btn_Cancel.Enabled = false;
                isCancel = true;
            }
            else
            {
                // The Cancel result makes FormClosing delete the extracted folder.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        #endregion

        #region ShowDialog静态方法

        /// <summary>
        /// 打开导入到iPhone窗口
        /// </summary>
        /// <param name="tmpFolder">待导入数据所在目录</param>
        /// <param name="device">iPhone设备</param>
        /// <param name="resource">资源接口</param>
        public static DialogResult ShowDialog(string tmpFolder, iPhoneInterface device, ResourceInterface resource)
        {
            // Shows the form modally and returns its DialogResult.
            iPhoneImportForm mForm = new iPhoneImportForm(tmpFolder, device, resource);
            return mForm.ShowDialog();
        }
        #endregion
    }
}
