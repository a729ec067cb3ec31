/*
 * Lets the user check phone items and back them up into one zip file, or pick such a file and
 * restore it. Backup builds one sync object per checked row, each writing into its own subfolder
 * of a fresh temporary folder. It then runs SyncManager.Export, whose progress events drive the
 * two bars and labels and whose completed event leaves its error in lastErr; that error decides
 * whether the folder gets zipped. Restore unzips into another temporary folder and hands it to
 * iPhoneImportForm. Row indices tie the list, ItemFolders, the cases of CreateSync and customPaths
 * together, so all four must keep the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// The function's window: backs the checked items up into one zip file, and restores such a
    /// file to the phone through iPhoneImportForm.
    /// </summary>
    public partial class SelectForm : ndGuiBaseForm
    {
        /// <summary>
        /// The folders of the fixed items, in the order of their rows; iPhoneImportForm reads them
        /// back by these names.
        /// </summary>
        private static readonly string[] ItemFolders = { "ItemContact", "ItemSMS", "ItemCallHistory", "ItemNote", "ItemCalendar", "ItemBook" };

        /// <summary>
        /// The phone given to every sync object, to the browser and to the import form;
        /// btnBackup_Click refuses to back up while it is null or not connected.
        /// </summary>
        private iPhoneInterface ndMobile;

        /// <summary>
        /// Phone paths added through the browser; their rows follow the fixed items.
        /// </summary>
        private List<string> customPaths = new List<string>();
        /// <summary>
        /// Cleared at the start of each Backup and set by ExportCompleted; Backup reads it after
        /// Export returns and packs the zip only while it is still null.
        /// </summary>
        private Exception lastErr;

        public SelectForm(iPhoneInterface iPhone, ResourceInterface iResource)
        {
            ndMobile = iPhone;
            ndResource = iResource;
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps rows 0 to 5 equal to ItemFolders and the cases of CreateSync. Each
        /// fixed row starts checked and is labelled by the key "WebBackup.Item." plus its folder
        /// name, e.g. "WebBackup.Item.ItemContact".
        /// </summary>
        protected override void InitControls()
        {
            base.InitControls();
            clbItems.Items.Clear();
            foreach (string folder in ItemFolders)
            {
                clbItems.Items.Add(ndResource.Language.GetString("WebBackup.Item." + folder), true);
            }
        }

        protected override void SetSkinInterface()
        {
            base.SetSkinInterface();
            SetTitleButtonSkin(btnAddPath);
            SetBottomButtonSkin(btnBackup);
            SetBottomButtonSkin(btnRestore);
            SetBottomButtonSkin(btnClose);
        }

        protected override void SetInterface()
        {
            base.SetInterface();
            this.Text = ndResource.Language.GetString("WebBackup.Text");
            btnAddPath.Text = ndResource.Language.GetString("SelectForm.Button.AddPath");
            btnBackup.Text = ndResource.Language.GetString("SelectForm.Button.Backup");
            btnRestore.Text = ndResource.Language.GetString("SelectForm.Button.Restore");
            btnClose.Text = ndResource.Language.GetString("Common.Button.Exit");
        }

        #region 备份与还原

        /// <summary>
        /// Exports the checked items into a new temporary folder, one folder each, and packs it
        /// into zipFile. The folder is removed afterwards, however it ended.
        /// </summary>
        internal bool Backup(string zipFile)
        {
            // A new GUID name keeps one backup's export apart from any other run's; the folder is
            // created only through the per-item CreateDirectory calls below.
            string tmpFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            lastErr = null;
            SyncManager ndSync = new SyncManager(ndResource);
            ndSync.SyncMainProgress += new EventHandler<SyncProgressEventArgs>(ExportMainProgress);
            ndSync.SyncSubProgress += new EventHandler<SyncProgressEventArgs>(ExportSubProgress);
            ndSync.SyncMainCompleted += new EventHandler<SyncCompletedEventArgs>(ExportCompleted);

            try
            {
                // Fixed rows use their ItemFolders name, e.g. index 2 gives ItemCallHistory. Added
                // paths are numbered from 1, so index 7 gives Custom2. Each sync object gets its
                // own folder.
                foreach (int index in clbItems.CheckedIndices)
                {
                    string folder = tmpFolder + @"\" + (index < ItemFolders.Length ? ItemFolders[index] : "Custom" + (index - ItemFolders.Length + 1));
                    Directory.CreateDirectory(folder);
                    ndSync.SyncList.Add(CreateSync(index, folder));
                }

                ndSync.Export();
                // The && skips packing when the export reported an error, so a failed export
                // writes no zip file.
                return lastErr == null && ZipHelper.PackFiles(zipFile, tmpFolder);
            }
            finally
            {
                // The delete has its own swallowed try, so a failed cleanup neither changes the
                // returned value nor replaces an exception thrown above.
                try
                {
                    if (Directory.Exists(tmpFolder))
                        Directory.Delete(tmpFolder, true);
                }
                catch (Exception) { }
            }
        }

        private SyncInterface CreateSync(int index, string folder)
        {
            switch (index)
            {
                case 0:
                    return new ContactSync(ndMobile, ndResource, folder);
                case 1:
                    return new SMSSync(ndMobile, ndResource, folder);
                case 2:
                    return new CallHistorySync(ndMobile, ndResource, folder);
                case 3:
                    return new NoteSync(ndMobile, ndResource, folder);
                case 4:
                    return new CalendarSync(ndMobile, ndResource, folder);
                case 5:
                    return new BooksSync(ndMobile, ndResource, folder);
                default:
                    // Rows past the fixed items map onto customPaths by offset, e.g. index 6 gives
                    // customPaths[0].
                    string path = customPaths[index - ItemFolders.Length];
                    return new CustomSync(ndMobile, ndResource, folder, path, IsPhoneDirectory(path));
            }
        }

        /// <summary>
        /// A path is a file when its parent folder lists it among its files.
        /// </summary>
        private bool IsPhoneDirectory(string path)
        {
            // The trailing slash is dropped first so the last part is the name. For
            // "/var/mobile/Media/", the parent is "/var/mobile" and the name is "Media". For "/a",
            // the slash is at 0, so the parent is "/". Any name missing from the parent's file
            // list counts as a directory.
            string trimmed = path.TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            string parent = slash > 0 ? trimmed.Substring(0, slash) : "/";
            return Array.IndexOf(ndMobile.GetFiles(parent), trimmed.Substring(slash + 1)) < 0;
        }

        /// <summary>
        /// Unzips a backup file into a new temporary folder and hands it to the restore wizard,
        /// which removes the folder itself. A file that is no zip, or does not unzip whole, is
        /// refused.
        /// </summary>
        internal void Restore(string zipFile)
        {
            string tmpFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The folder must exist before unzipping into it. On refusal it is deleted right away,
            // since the wizard never sees it.
            Directory.CreateDirectory(tmpFolder);
            // The || skips unzip for a file that is no zip; only a return of 1 from unzip is taken
            // as success.
            if (!ZipHelper.isZipFile(zipFile) || ZipHelper.unzip(zipFile, tmpFolder) != 1)
            {
                Directory.Delete(tmpFolder, true);
                MessageBox.Show(ndResource.Language.GetString("WebBackup.Message.NotBackupFile"),
                    ndResource.Language.GetString("Common.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            iPhoneImportForm.ShowDialog(tmpFolder, ndMobile, ndResource);
        }

        private void ExportMainProgress(object sender, SyncProgressEventArgs args)
        {
            // This scales to the bar's 0 to 100 range with integer arithmetic, e.g. step 3 of 12
            // gives 25. A Total of 0 divides by 1 instead of throwing.
            pgbMain.Value = 100 * args.Step / (args.Total == 0 ? 1 : args.Total);
            lblMain.Text = args.Text;
        }

        private void ExportSubProgress(object sender, SyncProgressEventArgs args)
        {
            pgbSub.Value = 100 * args.Step / (args.Total == 0 ? 1 : args.Total);
            lblSub.Text = args.Text;
            // This pumps the message queue so both bars and labels repaint while Backup runs
            // inside the click handler. The main handler has no such call, so its update shows at
            // the next sub step.
            Application.DoEvents();
        }

        private void ExportCompleted(object sender, SyncCompletedEventArgs args)
        {
            lastErr = args.LastErr;
        }

        #endregion

        #region 控件事件响应

        private void btnAddPath_Click(object sender, EventArgs e)
        {
            string path;
            // A path already added is ignored. A new one gets a checked row at the end, so its row
            // index minus ItemFolders.Length is its place in customPaths.
            if (iPhoneBrowser.ShownDialog(this, ndMobile, ndResource, out path) == DialogResult.OK && !customPaths.Contains(path))
            {
                customPaths.Add(path);
                clbItems.Items.Add(path, true);
            }
        }

        private void btnBackup_Click(object sender, EventArgs e)
        {
            // The connection is checked before the item count, so an unconnected phone gets the
            // connect message even when nothing is checked.
            if (ndMobile == null || !ndMobile.IsConnected)
            {
                MessageBox.Show(ndResource.Language.GetString("iPhoneSyncGuide.Message.PleaseConnectiPhone"),
                    ndResource.Language.GetString("Common.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (clbItems.CheckedIndices.Count == 0)
            {
                MessageBox.Show(ndResource.Language.GetString("WebBackup.Message.NoItem"),
                    ndResource.Language.GetString("Common.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = ndResource.Language.GetString("WebBackup.Message.FileFilter");
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                // Both buttons stay disabled while Backup runs, since its DoEvents calls could
                // otherwise let a click start a second backup or a restore.
                btnBackup.Enabled = btnRestore.Enabled = false;
                bool done = Backup(dialog.FileName);
                btnBackup.Enabled = btnRestore.Enabled = true;

                // The same box reports success or failure; a failure covers both an export error
                // and a failed PackFiles.
                MessageBox.Show(ndResource.Language.GetString(done ? "WebBackup.Message.BackupSuccess" : "WebBackup.Message.BackupFail"),
                    ndResource.Language.GetString("Common.Message.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = ndResource.Language.GetString("WebBackup.Message.FileFilter");
                // Cancelling the dialog does nothing; any checks on the file happen inside
                // Restore.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Restore(dialog.FileName);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
