namespace PriviZo.Functions.WebBackup
{
    using PriviZo.Mobile.iPhone;
    using PriviZo.Windows.Forms;
    using System.IO;

    /// <summary>
    /// Backs up the phone's books folder and restores it, as a custom item on that folder: the
    /// files with their owner and permissions.
    /// </summary>
    public class BooksSync : CustomSync
    {
        private const string Books_Folder = "/private/var/mobile/Media/Books";

        /// <summary>
        /// Starts from the books folder; when the folder holds a page file from an earlier export,
        /// the item saved there is restored instead.
        /// </summary>
        internal BooksSync(iPhoneInterface iphone, ResourceInterface iResource, string tmpFolder)
            : base(iphone, iResource, tmpFolder, Books_Folder, true)
        {
            string pageFile = tmpFolder.Trim(new char[] { '\\' }) + @"\PageFile.xml";
            if (File.Exists(pageFile))
            {
                this.CustomItem = PriviZo.SDK.Utility.Common.Deserialize<BackDataItem>(pageFile) ?? this.CustomItem;
            }
        }
    }
}
