/*
 * Copies a chosen phone file or folder to a local staging folder and back, and keeps each copied
 * path with its owner and permission strings. Export walks the phone tree through DownLoad, which
 * adds a DataInfo for every folder and file it fetches. GetAttributes then reads owner and
 * permission for those entries in batches of 1000, and the item is serialized to PageFile.xml. The
 * second constructor reloads that file, so Import can upload the staged tree through UpLoad and
 * have SetAttributes write the stored attributes back. Each stage reports through SyncSubProgress
 * with one SyncProgressEventArgs, checking its Cancel and Interrupt flags after each report, and
 * SyncCompleted fires once per Import or Export call.
 */
namespace PriviZo.Functions.WebBackup
{
    using PriviZo.Mobile.iPhone;
    using PriviZo.Windows.Forms;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows.Forms;

    public class CustomSync : SyncInterface
    {
        private iPhoneInterface iphone;
        protected ResourceInterface ndResource;
        /// <summary>
        /// Local staging folder, the base folder plus UserDefine; Export fills it and Import
        /// uploads everything under it.
        /// </summary>
        private string tmpFolder = string.Empty;

        /// <summary>
        /// Holds the chosen phone path and one DataInfo per recorded folder or file; this object is
        /// what PageFile.xml stores.
        /// </summary>
        private BackDataItem customItem;
        public BackDataItem CustomItem
        {
            get { return customItem; }
            set { customItem = value; }
        }

        private string pageFile = string.Empty;

        /// <summary>
        /// Starts a fresh selection for ipath without reading PageFile.xml, and creates the staging
        /// folder if absent. Backslashes are trimmed from both ends of baseFolder, so C:\Backup\
        /// gives C:\Backup\PageFile.xml and C:\Backup\UserDefine.
        /// </summary>
        internal CustomSync(iPhoneInterface iphone, ResourceInterface iResource, string baseFolder, string ipath, bool isdir)
        {
            this.pageFile = baseFolder.Trim(new char[] { '\\' }) + @"\PageFile.xml";
            this.tmpFolder = baseFolder.Trim(new char[] { '\\' }) + @"\UserDefine";
            this.iphone = iphone;
            this.ndResource = iResource;
            this.customItem = new BackDataItem(ipath, isdir);
            if (!Directory.Exists(this.tmpFolder))
            {
                Directory.CreateDirectory(this.tmpFolder);
            }
        }

        /// <summary>
        /// Restores the selection saved by Export; a missing page file or a null result from
        /// deserializing leaves an empty BackDataItem. This constructor does not create the staging
        /// folder, so if it is absent, Directory.GetFiles throws during Import and the exception
        /// ends up in LastErr.
        /// </summary>
        internal CustomSync(iPhoneInterface iphone, ResourceInterface iResource, string baseFolder)
        {
            this.pageFile = baseFolder.Trim(new char[] { '\\' }) + @"\PageFile.xml";
            this.tmpFolder = baseFolder.Trim(new char[] { '\\' }) + @"\UserDefine";
            this.iphone = iphone;
            this.ndResource = iResource;

            if (File.Exists(pageFile))
            {
                customItem = PriviZo.SDK.Utility.Common.Deserialize<BackDataItem>(pageFile);
            }

            if (this.customItem == null)
            {
                customItem = new BackDataItem();
            }
        }

        private event EventHandler<SyncProgressEventArgs> syncSubProgressHandler;

        /// <summary>
        /// The Synchronized accessors lock this instance while a handler is added or removed; the
        /// raising code reads the private field directly.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> SyncSubProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.syncSubProgressHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.syncSubProgressHandler -= value;
            }
        }

        private event EventHandler<SyncCompletedEventArgs> syncCompletedHandler;

        public event EventHandler<SyncCompletedEventArgs> SyncCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.syncCompletedHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.syncCompletedHandler -= value;
            }
        }

        /// <summary>
        /// Returns true only when the phone is connected and counting, uploading and the attribute
        /// pass all finish without throwing. A disconnected phone gives false with no LastErr set.
        /// SyncCompleted is raised after the try block in every case.
        /// </summary>
        public bool Import()
        {
            bool result = false;
            // Step and Total start at 0; Total is set after counting, and UpLoad adds one to Step
            // per file.
            SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "custom");
            SyncCompletedEventArgs completedArgs = new SyncCompletedEventArgs(this.tmpFolder);
            try
            {
                if (this.iphone.IsConnected)
                {
                    string root = string.Empty;

                    // A folder selection uploads into the folder itself; a single-file selection
                    // uploads into its parent folder, because the staging folder holds that file
                    // directly under its own name.
                    if (this.customItem.IsDirectory)
                    {
                        root = this.customItem.PhonePath;
                    }
                    else
                    {
                        root = Path.GetDirectoryName(this.customItem.PhonePath).Replace(@"\", "//");
                    }

                    int total = 0;
                    // This message goes out before counting, while Total is still 0.
                    e.Text = this.ndResource.Language.GetString("WebBackup.Message.CollectImportCustomInfo");
                    if (this.syncSubProgressHandler != null)
                    {
                        this.syncSubProgressHandler.Invoke(this, e);
                    }
                    // Files are counted first so that every UpLoad report can show Step out of
                    // Total; three files in the staging root plus two in a subfolder give Total 5.
                    this.GetPcFolderTotalFileCount(this.tmpFolder, ref total);
                    e.Total = total;
                    this.UpLoad(this.tmpFolder, root, e);
                    // Attributes are set only after all files are on the phone, since SetAttribute
                    // addresses the paths in DataInfos; its return value does not affect result.
                    this.SetAttributes();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                completedArgs.LastErr = ex;
            }

            if (this.syncCompletedHandler != null)
            {
                this.syncCompletedHandler(this, completedArgs);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds DataInfos on every call, so the saved page file lists only the latest download.
        /// Returns true only when the phone is connected and no step throws, and SyncCompleted is
        /// raised in every case.
        /// </summary>
        public bool Export()
        {
            bool result = false;
            SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "custom");
            SyncCompletedEventArgs completedArgs = new SyncCompletedEventArgs(this.tmpFolder);
            try
            {
                if (this.iphone.IsConnected)
                {
                    // Clearing first stops entries from an earlier Export being written again.
                    this.customItem.DataInfos.Clear();
                    if (this.customItem.IsDirectory)
                    {
                        int total = 0;
                        e.Text = this.ndResource.Language.GetString("WebBackup.Message.CollectExportCustomInfo");
                        if (this.syncSubProgressHandler != null)
                        {
                            this.syncSubProgressHandler.Invoke(this, e);
                        }

                        // With a folder selection, every file under it on the phone is counted so
                        // DownLoad can report Step out of Total.
                        this.GetiPhoneFolderTotalFileCount(this.customItem.PhonePath, ref total);
                        e.Total = total;
                        this.DownLoad(this.customItem.PhonePath, this.tmpFolder, e);
                    }
                    else
                    {
                        string fileName = Path.GetFileName(this.customItem.PhonePath);
                        e.Total = 1;
                        // Step is still 0 here, so this single message reads file 0 of 1.
                        e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.DownloadFile"), fileName, e.Step, e.Total);
                        if (this.syncSubProgressHandler != null)
                        {
                            this.syncSubProgressHandler.Invoke(this, e);
                        }

                        // A single file is recorded under an empty local path because it sits
                        // directly in the staging folder, under its own name.
                        this.customItem.DataInfos.Add(new DataInfo(string.Empty, this.customItem.PhonePath, false));
                        this.iphone.DownFromPhone(this.customItem.PhonePath, this.tmpFolder + @"\" + fileName, null, null);
                    }

                    // Runs for both branches, filling owner and permission on the entries just
                    // recorded.
                    this.GetAttributes();

                    // Writing the page file after the attributes are read lets a later Import,
                    // through the second constructor, restore paths together with their owners and
                    // permissions.
                    PriviZo.SDK.Utility.Common.Serialize<BackDataItem>(pageFile, this.customItem);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                completedArgs.LastErr = ex;
            }
            if (this.syncCompletedHandler != null)
            {
                this.syncCompletedHandler(this, completedArgs);
            }
            return result;
        }

        /// <summary>
        /// Sends stored owner and permission back to the phone with the SetAttribute command, 1000
        /// entries per command. Returns whether the last command sent succeeded; any exception is
        /// swallowed and leaves succeeded at its current value.
        /// </summary>
        private bool SetAttributes()
        {
            bool succeeded = false;
            StringBuilder builder = new StringBuilder();
            try
            {
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "custom");
                string output = string.Empty;
                StringBuilder attributes = new StringBuilder();
                List<DataInfo> list;
                int counter = 0;
                int batchSize = 1000;
                int remaining = this.customItem.DataInfos.Count;
                int batch = 0;
                // Ceiling division: 2500 entries give 2 + 1 = 3 batches, of 1000, 1000 and 500.
                int batchCount = (remaining / batchSize) + ((remaining % batchSize) == 0 ? 0 : 1);
                int count = 0;
                int maxTryTime = 5;
                e.Total = this.customItem.DataInfos.Count;
                string changeAttributeInfo = this.ndResource.Language.GetString("WebBackup.Message.SetAttribute");
                while (batch < batchCount)
                {
                    if (e.Cancel)
                    {
                        break;
                    }
                    // Only the final batch is shortened; in the 2500 example the third GetRange
                    // takes 500 entries starting at 2000.
                    if (batchSize > remaining)
                    {
                        batchSize = remaining;
                    }
                    list = this.customItem.DataInfos.GetRange(counter, batchSize);
                    e.Text = string.Format(changeAttributeInfo, e.Step, e.Total);
                    if (this.syncSubProgressHandler != null)
                    {
                        this.syncSubProgressHandler.Invoke(this, e);
                    }
                    if (!e.Cancel)
                    {
                        if (e.Interrupt)
                        {
                            break;
                        }
                        // Step advances by the whole batch before the command runs, so progress
                        // counts entries sent rather than entries confirmed.
                        e.Step += batchSize;

                        if ((list != null) && (list.Count > 0))
                        {
                            attributes.Remove(0, attributes.Length);
                            // Each line sent is owner, path and mode separated by tabs and ending
                            // in a newline.
                            foreach (DataInfo info in list)
                            {
                                // Entries lacking a permission or an owner, such as those
                                // GetAttributes could not match, are left out of the command.
                                if (!string.IsNullOrEmpty(info.Power) && !string.IsNullOrEmpty(info.Owner))
                                {
                                    // Folders are always sent with mode 777; a folder whose path
                                    // contains var/mobile/ is sent with owner 501 in place of its
                                    // stored owner.
                                    if (info.IsDirectory)
                                    {
                                        if (info.IPath.Contains("var/mobile/"))
                                        {
                                            attributes.Append("501" + '\t' + info.IPath + '\t' + "777" + '\n');
                                        }
                                        else
                                        {
                                            attributes.Append(info.Owner + '\t' + info.IPath + '\t' + "777" + '\n');
                                        }
                                    }
                                    else
                                    {
                                        attributes.Append(info.Owner + '\t' + info.IPath + '\t' + info.Power + '\n');
                                    }
                                }
                            }

                            count = 0;
                            succeeded = false;
                            // A batch in which every entry was skipped sends nothing and leaves
                            // succeeded false.
                            if (attributes.Length > 0)
                            {
                                // Retries after 50 ms pauses, keeping the UI message loop running,
                                // until the command succeeds, cancel is set or count passes
                                // maxTryTime; with maxTryTime 5 that allows 6 attempts.
                                while (!(succeeded = this.iphone.ExecuteCmd("SetAttribute", attributes.ToString(), ref output)))
                                {
                                    Application.DoEvents();
                                    System.Threading.Thread.Sleep(50);
                                    count++;
                                    if ((count > maxTryTime) || e.Cancel)
                                    {
                                        break;
                                    }
                                }
                            }

                            string sectionString;
                            DataInfo mItem;
                            if (succeeded)
                            {
                                // The path is taken as the second tab-separated field of each
                                // output line. Lines without a second field, and lines ending in
                                // SUCCEED, produce no message.
                                string[] outputStrArray = output.Split(new char[] { '\n' });
                                mItem = null;

                                for (int i = 0; i < outputStrArray.Length; i++)
                                {
                                    try
                                    {
                                        sectionString = outputStrArray[i].Split(new char[] { '\t' })[1];
                                    }
                                    catch
                                    {
                                        sectionString = string.Empty;
                                    }

                                    if (sectionString != string.Empty && !outputStrArray[i].Trim().EndsWith("SUCCEED"))
                                    {
                                        mItem = null;

                                        // The line's index is tried first as a direct match into
                                        // DataInfos; only when it does not match is the whole list
                                        // searched by path.
                                        if (this.customItem.DataInfos[i].IPath == sectionString)
                                        {
                                            mItem = this.customItem.DataInfos[i];
                                        }
                                        else
                                        {
                                            foreach (DataInfo item in this.customItem.DataInfos)
                                            {
                                                if (item.IPath == sectionString)
                                                {
                                                    mItem = item;
                                                    break;
                                                }
                                            }
                                        }

                                        if (mItem != null)
                                        {
                                            builder.Append(string.Format(this.ndResource.Language.GetString("Restore.Message.SetFail"), mItem.IPath, mItem.Power, mItem.Owner));
                                        }
                                    }
                                }
                            }
                        }

                        // The counters advance only on the branch without cancel; a cancel set
                        // during the report is caught by the check at the top of the next pass.
                        counter += batchSize;
                        remaining -= batchSize;
                        batch++;
                    }
                }

                // Step is set to Total for the closing report even when the loop stopped early.
                e.Step = e.Total;
                e.Text = string.Format(changeAttributeInfo, e.Step, e.Total);
                if (this.syncSubProgressHandler != null)
                {
                    this.syncSubProgressHandler.Invoke(this, e);
                }
                System.Threading.Thread.Sleep(1000);
            }
            catch
            {
            }
            return succeeded;
        }

        /// <summary>
        /// Reads owner and permission for each DataInfo path with the GetAttribute command, 1000
        /// paths per command, and stores them on the matching entries. The return value and the
        /// swallowed exceptions work as in SetAttributes.
        /// </summary>
        private bool GetAttributes()
        {
            bool succeeded = false;
            try
            {
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "custom");
                string output = string.Empty;
                StringBuilder builder = new StringBuilder();
                List<DataInfo> list;
                int counter = 0;
                int batchSize = 1000;
                int remaining = this.customItem.DataInfos.Count;
                int batch = 0;
                // A single-file Export leaves one entry, which gives one batch of size 1.
                int batchCount = (remaining / batchSize) + ((remaining % batchSize) == 0 ? 0 : 1);
                int count = 0;
                int maxTryTime = 5;
                e.Total = this.customItem.DataInfos.Count;
                string getAttributeMessage = this.ndResource.Language.GetString("WebBackup.Message.GetAttribute");
                while (batch < batchCount)
                {
                    // A cancel ends the reading, as in SetAttributes; the batch counters only
                    // advance while it is not set.
                    if (e.Cancel || remaining <= 0)
                    {
                        break;
                    }
                    if (batchSize > remaining)
                    {
                        batchSize = remaining;
                    }
                    list = this.customItem.DataInfos.GetRange(counter, batchSize);
                    e.Text = string.Format(getAttributeMessage, e.Step, e.Total);
                    if (this.syncSubProgressHandler != null)
                    {
                        this.syncSubProgressHandler.Invoke(this, e);
                    }
                    if (!e.Cancel)
                    {
                        if (e.Interrupt)
                        {
                            break;
                        }
                        e.Step += batchSize;
                        if ((list != null) && (list.Count > 0))
                        {
                            builder.Remove(0, builder.Length);
                            foreach (DataInfo info in list)
                            {
                                // The command text is one phone path per line.
                                builder.Append(info.IPath + '\n');
                            }

                            count = 0;
                            succeeded = false;
                            // Same retry rule as in SetAttributes: at most 6 attempts, 50 ms
                            // apart, or fewer if cancel is set.
                            while (!(succeeded = this.iphone.ExecuteCmd("GetAttribute", builder.ToString(), ref output)))
                            {
                                Application.DoEvents();
                                System.Threading.Thread.Sleep(50);
                                count++;
                                if ((count > maxTryTime) || e.Cancel)
                                {
                                    break;
                                }
                            }

                            string sectionString;
                            if (succeeded)
                            {
                                string[] outputStrArray = output.Split(new char[] { '\n' });
                                DataInfo mItem = null;
                                string[] mRstr;
                                for (int i = 0; i < outputStrArray.Length; i++)
                                {
                                    // Empty fields from doubled tabs are dropped, and fields are
                                    // read from both ends: for p TAB a TAB b TAB c, the path is p,
                                    // the permission b and the owner c. Lines with fewer than
                                    // three fields are ignored.
                                    mRstr = outputStrArray[i].Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (mRstr != null && mRstr.Length >= 3)
                                    {
                                        sectionString = mRstr[0].Trim();

                                        string owner = mRstr[mRstr.Length - 1].Trim();
                                        string power = mRstr[mRstr.Length - 2].Trim();

                                        mItem = null;
                                        // Output lines are matched by their index within this
                                        // batch first, then by a search of the batch by path.
                                        if (list[i].IPath == sectionString)
                                        {
                                            mItem = list[i];
                                        }
                                        else
                                        {
                                            foreach (DataInfo item in list)
                                            {
                                                if (item.IPath == sectionString)
                                                {
                                                    mItem = item;
                                                    break;
                                                }
                                            }
                                        }

                                        if (mItem != null)
                                        {
                                            // Entries that no output line matches keep whatever
                                            // Owner and Power they already had.
                                            mItem.Owner = owner;
                                            mItem.Power = power;
                                        }
                                    }
                                }
                            }
                        }

                        counter += batchSize;
                        remaining -= batchSize;
                        batch++;
                    }
                }

                e.Step = e.Total;
                e.Text = string.Format(getAttributeMessage, e.Step, e.Total);
                if (this.syncSubProgressHandler != null)
                {
                    this.syncSubProgressHandler.Invoke(this, e);
                }
                System.Threading.Thread.Sleep(1000);
            }
            catch
            {
            }
            return succeeded;
        }

        /// <summary>
        /// Copies a phone folder into local depth-first: it records the folder, then records and
        /// downloads each file, then creates and recurses into each subfolder. Stored local paths
        /// have tmpFolder removed, so the top folder is recorded as an empty string and a file
        /// directly in it as \name.
        /// </summary>
        private void DownLoad(string remote, string local, SyncProgressEventArgs argp)
        {
            this.customItem.DataInfos.Add(new DataInfo(local.Replace(this.tmpFolder, ""), remote, true));
            string[] files = this.iphone.GetFiles(remote);
            string localFile;
            string remoteFile;
            if ((files != null) && (files.Length > 0))
            {
                foreach (string fileName in files)
                {
                    localFile = local + @"\" + fileName;
                    remoteFile = remote + "/" + fileName;
                    argp.Step++;
                    argp.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.DownloadFile"), fileName, argp.Step, argp.Total);
                    if (this.syncSubProgressHandler != null)
                    {
                        this.syncSubProgressHandler.Invoke(this, argp);
                    }
                    // A cancelled file is skipped and the loop moves on; Interrupt stops only this
                    // folder's file loop, and its subfolders are still walked.
                    if (!argp.Cancel)
                    {
                        if (argp.Interrupt)
                        {
                            break;
                        }
                        this.customItem.DataInfos.Add(new DataInfo(localFile.Replace(this.tmpFolder, ""), remoteFile, false));

                        this.iphone.DownFromPhone(remoteFile, localFile, null, null);
                    }
                }
            }

            string nSubDirectory;
            string[] directories = this.iphone.GetDirectories(remote);
            if ((directories != null) && (directories.Length > 0))
            {
                foreach (string subDirectory in directories)
                {
                    nSubDirectory = remote + @"/" + subDirectory;
                    // The local subfolder is created before recursion, because its files are
                    // written straight into it.
                    Directory.CreateDirectory(local + @"\" + subDirectory);
                    this.DownLoad(nSubDirectory, local + @"\" + subDirectory, argp);
                }
            }
        }

        /// <summary>
        /// Adds the number of files in folder and all its subfolders on the phone to count. TrimEnd
        /// stops a doubled slash, so a/ plus b becomes a/b.
        /// </summary>
        private void GetiPhoneFolderTotalFileCount(string folder, ref int count)
        {
            string[] files = this.iphone.GetFiles(folder);
            count += files.Length;
            foreach (string directory in this.iphone.GetDirectories(folder))
            {
                this.GetiPhoneFolderTotalFileCount(folder.TrimEnd(new char[] { '/' }) + "/" + directory, ref count);
            }
        }

        /// <summary>
        /// Counts local files recursively; GetDirectories returns full paths, so each is passed on
        /// unchanged.
        /// </summary>
        private void GetPcFolderTotalFileCount(string folder, ref int count)
        {
            string[] files = System.IO.Directory.GetFiles(folder);
            count += files.Length;
            foreach (string directory in System.IO.Directory.GetDirectories(folder))
            {
                this.GetPcFolderTotalFileCount(directory, ref count);
            }
        }

        /// <summary>
        /// Uploads the files of local into remote, then creates each subfolder on the phone and
        /// recurses into it. It does not change DataInfos, so the attribute list Import uses comes
        /// from the saved page file.
        /// </summary>
        private void UpLoad(string local, string remote, SyncProgressEventArgs argp)
        {
            string[] files = Directory.GetFiles(local);
            string fileName;
            string remoteFile;
            if ((files != null) && (files.Length > 0))
            {
                foreach (string locFile in files)
                {
                    fileName = Path.GetFileName(locFile);
                    remoteFile = remote + @"/" + fileName;
                    argp.Step++;
                    argp.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.UploadFile"), fileName, argp.Step, argp.Total);
                    if (this.syncSubProgressHandler != null)
                    {
                        this.syncSubProgressHandler.Invoke(this, argp);
                    }
                    // Cancel skips one file; Interrupt stops this folder's file loop, but its
                    // subfolders are still uploaded.
                    if (!argp.Cancel)
                    {
                        if (argp.Interrupt)
                        {
                            break;
                        }
                        this.iphone.CopyToPhone(locFile, remoteFile, null, null);
                    }
                }
            }

            string nSubDirectory;
            string[] directories = Directory.GetDirectories(local);
            if ((directories != null) && (directories.Length > 0))
            {
                foreach (string subDirectory in directories)
                {
                    // GetFileName on a folder path returns its last segment, so
                    // C:\Backup\UserDefine\Docs maps to remote/Docs.
                    nSubDirectory = remote + @"/" + Path.GetFileName(subDirectory);
                    this.iphone.CreateDirectory(nSubDirectory);
                    this.UpLoad(subDirectory, nSubDirectory, argp);
                }
            }
        }
    }
}
