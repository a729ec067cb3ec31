/*
 * Moves an iPhone address book to and from a folder of vCard files. Export downloads the device's
 * contact and image databases into temporary files, reads them into ContactPerson objects, and
 * writes one .vcf per person under the folder's Contact subfolder. Import reads .vcf files back
 * into ContactPerson objects and hands them to the AddressBookDB reached through GetInstance,
 * which merges them and is then synced to the device. Both run only while the device is connected,
 * report each step through one reused SyncProgressEventArgs, and end by raising SyncCompleted with
 * any caught exception in LastErr. Label keys such as "_$!<Home>!$_" are mapped to vCard types in
 * Export and back in Import, so a change to one mapping needs the matching change in the other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;
using PriviZo.Windows.Forms;
using PriviZo.Mobile.iPhone;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PriviZo.PDI.rfc2426;


namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Holds the device, the resource for localized messages, the two on-device database paths and
    /// the working folder. The folder given at construction is both Export's output root and
    /// Import's input root.
    /// </summary>
    public class ContactSync : SyncInterface
    {
        /// <summary>
        /// Device connection used for downloads, existence checks and AddressBookDB. Export and
        /// Import do nothing unless it is non-null and connected.
        /// </summary>
        private iPhoneInterface iphone = null;
        /// <summary>
        /// Supplies the localized progress texts; the same object is handed to MergeForm when a
        /// conflict is shown.
        /// </summary>
        protected ResourceInterface ndResource;
        /// <summary>
        /// Device path of the contact database. The constructor may rewrite it, which is why it is
        /// a per-instance field and not a constant.
        /// </summary>
        private string Contact_DB = "/private/var/root/Library/AddressBook/AddressBook.sqlitedb";
        private string ContactImage_DB = "/private/var/root/Library/AddressBook/AddressBookImages.sqlitedb";
        /// <summary>
        /// Root of the vCard folder: Export writes under its Contact subfolder, and Import reads
        /// from there or from the root itself.
        /// </summary>
        private string tmpFolder = string.Empty;

        /// <summary>
        /// Precondition: iphone must be non-null, because its VersionNumber is read here.
        /// </summary>
        internal ContactSync(iPhoneInterface iphone, ResourceInterface iResource, string tmpFolder)
        {
            this.iphone = iphone;
            this.ndResource = iResource;
            this.tmpFolder = tmpFolder;
            // When VersionNumber is 113 or above, each "root" in both paths becomes "mobile", so
            // ".../var/root/Library/..." turns into ".../var/mobile/Library/...".
            if (iphone.VersionNumber >= 113)
            {
                Contact_DB = Contact_DB.Replace("root", "mobile");
                ContactImage_DB = ContactImage_DB.Replace("root", "mobile");
            }
        }

        #region EventHandler
        /// <summary>
        /// Backing delegates for the two events. Export and Import raise them directly, and a null
        /// field means no subscriber.
        /// </summary>
        private EventHandler<SyncProgressEventArgs> _SyncProgress;
        private EventHandler<SyncCompletedEventArgs> _SyncCompleted;

        /// <summary>
        /// Subscribers here receive the reports raised through _SyncProgress in both Export and
        /// Import. Add and remove lock this instance through MethodImplOptions.Synchronized, so
        /// concurrent subscriptions don't lose each other's handlers.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> SyncSubProgress
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _SyncProgress += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _SyncProgress -= value; }
        }

        public event EventHandler<SyncCompletedEventArgs> SyncCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _SyncCompleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _SyncCompleted -= value; }
        }
        #endregion

        /// <summary>
        /// Returns the Cancel flag left on the progress arguments at the end. It stays false when
        /// no device is connected, when an exception is caught, and when Interrupt stops the vCard
        /// loop, because those paths skip the assignment.
        /// </summary>
        public bool Export()
        {
            bool isCancel = false;
            if (iphone != null && iphone.IsConnected == true)
            {
                // One arguments object carries every progress report in Export. Handlers see Step,
                // Total and Text change on the same instance, and set Cancel or Interrupt on it.
                SyncProgressEventArgs arg = new SyncProgressEventArgs(0, 0, "contact");
                SyncCompletedEventArgs comArg = new SyncCompletedEventArgs("contact");
                // These are declared outside the try so the finally block can release them. They
                // stay null if an exception comes before they are set.
                string contactDB = null;
                string contactImageDB = null;
                ContactDB contact_db = null;
                try
                {
                    arg.Text = ndResource.Language.GetString("WebBackup.Message.DownloadAddressBookDB");
                    if (_SyncProgress != null) _SyncProgress(this, arg);

                    // Path.GetTempFileName creates an empty file, so each local copy exists even
                    // when nothing is downloaded over it.
                    contactDB = Path.GetTempFileName();
                    contactImageDB = Path.GetTempFileName();

                    // A database that is absent on the device is not downloaded. Its empty
                    // temporary file is still passed to ContactDB below.
                    if (iphone.Exists(Contact_DB))
                        iphone.DownFromPhone(Contact_DB, contactDB, null, null);
                    if (iphone.Exists(ContactImage_DB))
                        iphone.DownFromPhone(ContactImage_DB, contactImageDB, null, null);

                    // Cancel is cleared before loading, so a flag set by a handler during the
                    // first report doesn't carry into the export.
                    arg.Cancel = false;

                    contact_db = new ContactDB(contactDB, contactImageDB, iphone);
                    // Progress callback for reading the databases. Returning false tells the
                    // loader to stop.
                    List<ContactPerson> ContactPersonList = contact_db.GetPersonDTOList(delegate(int current, int total, string text)
                    {
                        arg.Total = total;
                        arg.Step = current;
                        arg.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportContact"), arg.Step, arg.Total);
                        if (_SyncProgress != null) _SyncProgress(this, arg);
                        if (arg.Interrupt)
                            return false;
                        else
                            return true;
                    });
                    // The downloaded copies are read only while the contact list is built.
                    // Disposing here, before the temporary files are deleted at the end,
                    // releases the database on those files first.
                    contact_db.Dispose();

                    // vCards are written only when the load wasn't interrupted and returned at
                    // least one person. A null or empty list goes straight to the completion code.
                    if (arg.Interrupt == false && ContactPersonList != null && ContactPersonList.Count > 0)
                    {
                        string message = ndResource.Language.GetString("iPhoneSyncGuide.Message.CreatevCard");
                        // Step restarts at 0 and Total becomes the person count. With 3 persons
                        // the reports read 0/3, then 1/3, 2/3 and 3/3.
                        arg.Total = ContactPersonList.Count;
                        arg.Step = 0;
                        arg.Text = string.Format(message, arg.Step, arg.Total);
                        if (_SyncProgress != null) _SyncProgress(this, arg);

                        foreach (ContactPerson person in ContactPersonList)
                        {
                            arg.Step++;
                            arg.Text = string.Format(message, arg.Step, arg.Total);
                            if (_SyncProgress != null) _SyncProgress(this, arg);
                            // Interrupt returns false at once. That skips the completed event.
                            // Cancel instead keeps the loop running without writing files, so
                            // progress still reaches the total.
                            if (arg.Interrupt) return false;
                            // Cancel skips building and writing the vCard for this person only;
                            // the loop still visits every person.
                            if (arg.Cancel == false)
                            {
                                vCardEx vcard = new vCardEx();
                                // The name part between first name and prefix is an empty string.
                                // The formatted name is person.ToString(), the same text used for
                                // the file name below.
                                Name name = new Name(person.LastName, person.FirstName, string.Empty, person.Prefix, person.Suffix);
                                vcard.Name = name;
                                vcard.FormattedName = person.ToString();
                                if (string.IsNullOrEmpty(person.NickName) == false)
                                {
                                    // Nicknames are stored as one comma-separated text. "Bob,,Rob"
                                    // gives two vCard nicknames, Bob and Rob, because empty
                                    // entries are dropped.
                                    string[] nicklist = person.NickName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string nick in nicklist)
                                        vcard.NickNames.Add(nick);
                                }
                                if (string.IsNullOrEmpty(person.Organization) == false)
                                    vcard.Organization = person.Organization;
                                // Department is appended to any organization after a ';', so
                                // "Acme" and "Sales" give "Acme;Sales", and a department alone
                                // gives just "Sales". Import splits this text back on ';'.
                                if (string.IsNullOrEmpty(person.Department) == false)
                                    vcard.Organization = (string.IsNullOrEmpty(vcard.Organization) == true ? string.Empty : vcard.Organization + ";") + person.Department;
                                if (string.IsNullOrEmpty(person.JobTitle) == false)
                                    vcard.Title = person.JobTitle;
                                if (string.IsNullOrEmpty(person.Note) == false)
                                {
                                    // Notes are split on blank lines, so "a\r\n\r\nb" becomes two
                                    // vCard notes. Import rejoins them with the same separator.
                                    string[] noteList = person.Note.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string note in noteList)
                                        vcard.Notes.Add(note);
                                }
                                if (person.Birthday.HasValue == true)
                                    vcard.BirthDate = person.Birthday.Value;

                                // These flags give the typed slot only to the first email with
                                // each of the Home, Work and Other keys. Later ones with the same
                                // key are written as Custom with the label text HOME, WORK or
                                // OTHER.
                                bool haveHomeMail = false, haveWorkMail = false, haveOtherMail = false;
                                if (person.PropertyList != null && person.PropertyList.Count > 0)
                                {
                                    foreach (PropertyDTO pdto in person.PropertyList)
                                    {
                                        // Properties with a null value are skipped entirely.
                                        if (pdto.Value != null)
                                        {
                                            if (pdto.Property == PropertyTypes.Phone)
                                            {
                                                // Known phone label keys map to vCard phone types.
                                                // Any other key is kept as a Custom number that
                                                // carries the key itself as its label. The Other key
                                                // maps to otherFax, and Import maps otherFax back to
                                                // the same key.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<Home>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.Home, pdto.Value.ToString()); break;
                                                    case "_$!<Work>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.Work, pdto.Value.ToString()); break;
                                                    case "_$!<Mobile>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.Cellular, pdto.Value.ToString()); break;
                                                    case "_$!<Main>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.Main, pdto.Value.ToString()); break;
                                                    case "_$!<Pager>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.Pager, pdto.Value.ToString()); break;
                                                    case "_$!<HomeFAX>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.FaxHome, pdto.Value.ToString()); break;
                                                    case "_$!<WorkFAX>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.FaxWork, pdto.Value.ToString()); break;
                                                    case "_$!<Other>!$_": vcard.PhoneNumbers.Add(PhoneNumberType_enum.otherFax, pdto.Value.ToString()); break;
                                                    default: vcard.PhoneNumbers.Add(PhoneNumberType_enum.Custom, pdto.LabelKey, pdto.Value.ToString()); break;
                                                }
                                            }
                                            else if (pdto.Property == PropertyTypes.EMail)
                                            {
                                                // Unknown email label keys become Custom addresses
                                                // labelled with the key itself.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<Home>!$_":
                                                        if (haveHomeMail == false)
                                                        {
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Home, "HOME", pdto.Value.ToString());
                                                            haveHomeMail = true;
                                                        }
                                                        else
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Custom, "HOME", pdto.Value.ToString());
                                                        break;
                                                    case "_$!<Work>!$_":
                                                        if (haveWorkMail == false)
                                                        {
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Work, "WORK", pdto.Value.ToString());
                                                            haveWorkMail = true;
                                                        }
                                                        else
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Custom, "WORK", pdto.Value.ToString());
                                                        break;
                                                    case "_$!<Other>!$_":
                                                        if (haveOtherMail == false)
                                                        {
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Intenet, "OTHER", pdto.Value.ToString());
                                                            haveOtherMail = true;
                                                        }
                                                        else
                                                            vcard.EmailAddresses.Add(EmailAddressType_enum.Custom, "OTHER", pdto.Value.ToString());
                                                        break;
                                                    default: vcard.EmailAddresses.Add(EmailAddressType_enum.Custom, pdto.LabelKey, pdto.Value.ToString()); break;
                                                }
                                            }
                                            else if (pdto.Property == PropertyTypes.Url)
                                            {
                                                // URL label keys map to types. The HomePage key
                                                // becomes Default, which Import turns back into the
                                                // HomePage key.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<HomePage>!$_": vcard.Urls.Add(UrlType_enum.Default, pdto.Value.ToString()); break;
                                                    case "_$!<Home>!$_": vcard.Urls.Add(UrlType_enum.Home, pdto.Value.ToString()); break;
                                                    case "_$!<Work>!$_": vcard.Urls.Add(UrlType_enum.Work, pdto.Value.ToString()); break;
                                                    case "_$!<Other>!$_": vcard.Urls.Add(UrlType_enum.Other, pdto.Value.ToString()); break;
                                                    default: vcard.Urls.Add(UrlType_enum.Custom, pdto.LabelKey, pdto.Value.ToString()); break;
                                                }
                                            }
                                            else if (pdto.Property == PropertyTypes.IM)
                                            {
                                                IMDTO im;
                                                // A value that isn't an IMDTO makes the cast throw.
                                                // The catch then continues with the next property,
                                                // so only that entry is dropped.
                                                try
                                                {
                                                    im = (IMDTO)pdto.Value;
                                                }
                                                catch
                                                {
                                                    continue;
                                                }
                                                // The Home, Work and Other keys set the IM type with
                                                // an empty custom name. Any other key becomes a
                                                // Custom IM that carries the key as its name, which
                                                // Import reads back from CustomName.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<Home>!$_": vcard.IMAddresses.Add(IMConvertHelper.IMLabelConvert(im.Service), im.Username, IMType_enum.Home, string.Empty); break;
                                                    case "_$!<Work>!$_": vcard.IMAddresses.Add(IMConvertHelper.IMLabelConvert(im.Service), im.Username, IMType_enum.Work, string.Empty); break;
                                                    case "_$!<Other>!$_": vcard.IMAddresses.Add(IMConvertHelper.IMLabelConvert(im.Service), im.Username, IMType_enum.Other, string.Empty); break;
                                                    default: vcard.IMAddresses.Add(IMConvertHelper.IMLabelConvert(im.Service), im.Username, IMType_enum.Custom, pdto.LabelKey); break;
                                                }
                                            }
                                            else if (pdto.Property == PropertyTypes.Address)
                                            {
                                                AddressDTO addr;
                                                try
                                                {
                                                    // As with IM entries, a value that isn't an
                                                    // AddressDTO drops only this property.
                                                    addr = (AddressDTO)pdto.Value;
                                                }
                                                catch
                                                {
                                                    continue;
                                                }
                                                // The Custom case puts the label key where the typed
                                                // cases pass their first empty string. The street,
                                                // city, state, zip, country and country code follow
                                                // in the same order in every case.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<Home>!$_": vcard.Addresses.Add(DeliveryAddressType_enum.Home, string.Empty, string.Empty, string.Empty, addr.Street, addr.City, addr.State, addr.Zip, addr.Country, addr.CountryCode); break;
                                                    case "_$!<Work>!$_": vcard.Addresses.Add(DeliveryAddressType_enum.Work, string.Empty, string.Empty, string.Empty, addr.Street, addr.City, addr.State, addr.Zip, addr.Country, addr.CountryCode); break;
                                                    case "_$!<Main>!$_": vcard.Addresses.Add(DeliveryAddressType_enum.Main, string.Empty, string.Empty, string.Empty, addr.Street, addr.City, addr.State, addr.Zip, addr.Country, addr.CountryCode); break;
                                                    case "_$!<Other>!$_": vcard.Addresses.Add(DeliveryAddressType_enum.Other, string.Empty, string.Empty, string.Empty, addr.Street, addr.City, addr.State, addr.Zip, addr.Country, addr.CountryCode); break;
                                                    default: vcard.Addresses.Add(DeliveryAddressType_enum.Custom, pdto.LabelKey, string.Empty, string.Empty, addr.Street, addr.City, addr.State, addr.Zip, addr.Country, addr.CountryCode); break;
                                                }
                                            }
                                            else if (pdto.Property == PropertyTypes.Birthday)
                                            {
                                                // Birthday-typed properties hold the other dates
                                                // (anniversary, other, custom), not the main
                                                // birthday, which was set from person.Birthday
                                                // above. Each value is turned into text and read
                                                // with DateTime.Parse in the current culture. Text
                                                // it can't parse throws, which ends the whole export
                                                // through the outer catch.
                                                switch (pdto.LabelKey)
                                                {
                                                    case "_$!<Anniversary>!$_": vcard.Dates.Add(DateType_enum.Anniversary, DateTime.Parse(pdto.Value.ToString())); break;
                                                    case "_$!<Other>!$_": vcard.Dates.Add(DateType_enum.Other, DateTime.Parse(pdto.Value.ToString())); break;
                                                    default: vcard.Dates.Add(DateType_enum.Custom, pdto.LabelKey, DateTime.Parse(pdto.Value.ToString())); break;
                                                }
                                            }
                                        }
                                    }
                                }

                                // GroupName is written as the vCard category, and Import reads the
                                // category back into GroupName.
                                if (string.IsNullOrEmpty(person.GroupName) == false)
                                    vcard.Category = person.GroupName;

                                // The photo comes from the first of Photo, Phote_Src and
                                // Photo_Thumbnail whose Data isn't null.
                                Image img = null;
                                if (person.Photo != null)
                                    img = person.Photo.Data;
                                if (img == null && person.Phote_Src != null)
                                    img = person.Phote_Src.Data;
                                if (img == null && person.Photo_Thumbnail != null)
                                    img = person.Photo_Thumbnail.Data;

                                if (img != null)
                                    vcard.Photo = img;

                                // The name is made usable as a file name in two passes: the fixed
                                // list of characters, then Path.GetInvalidFileNameChars, each
                                // replaced by '_'. For example, "A/B: C" becomes "A_B_ C".
                                string filename = person.ToString().Replace("\\", "_").Replace("/", "_").Replace(":", "_").Replace("*", "_").Replace("?", "_").Replace("\"", "_").Replace("<", "_").Replace(">", "_").Replace("|", "_");
                                foreach (char ch in Path.GetInvalidFileNameChars())
                                    filename = filename.Replace(ch, '_'); 
                                // An empty formatted name falls back to a fixed file name.
                                if (string.IsNullOrEmpty(filename))
                                    filename = "Null Name";

                                // Files go under the Contact subfolder of tmpFolder, which Import
                                // reads first.
                                string path = tmpFolder + @"\Contact\";
                                string vcfile = path + filename + ".vcf";
                                if (!Directory.Exists(path))
                                    Directory.CreateDirectory(path);
                                // A name that is already taken gets a counter. With Ann.vcf
                                // present the next Ann goes to Ann(1).vcf, and if that exists too,
                                // to Ann(2).vcf. The counter restarts at 1 for each person, so
                                // every existing name is probed again.
                                int n = 1;
                                while (File.Exists(vcfile))
                                {
                                    vcfile = tmpFolder + @"\Contact\" + filename + "(" + n.ToString() + ").vcf";
                                    n++;
                                }
                                vcard.ToFile(vcfile);
                            }
                        }
                    }

                    // Only this path copies Cancel into the completed arguments and into the
                    // return value; the catch leaves IsCancel unset.
                    comArg.IsCancel = arg.Cancel;
                    isCancel = comArg.IsCancel;
                }
                catch (Exception e)
                {
                    // The exception is kept for SyncCompleted handlers and not rethrown, so
                    // callers learn of a failure only through LastErr.
                    comArg.LastErr = e;
                }
                finally
                {
                    // The database and its temporary copies are released however the export
                    // ended, an interrupt or an exception included.
                    if (contact_db != null)
                        contact_db.Dispose();
                    // File.Exists returns false for a null path, so copies that were never created
                    // are skipped.
                    if (File.Exists(contactDB))
                        File.Delete(contactDB);
                    if (File.Exists(contactImageDB))
                        File.Delete(contactImageDB);
                }

                // SyncCompleted is raised after cleanup on success and after a caught failure. It
                // is not raised after Interrupt in the vCard loop, because that path returns from
                // inside the try, although the finally block still runs.
                if (_SyncCompleted != null)
                {
                    _SyncCompleted(this, comArg);
                    // Application.DoEvents then processes pending window messages on the calling
                    // thread before Export returns.
                    Application.DoEvents();
                }
            }

            return isCancel;
        }

        /// <summary>
        /// Handles each DataConflict from AddressBookDB by showing a modal MergeForm built from the
        /// conflict's arguments. ShowDialog blocks the raising thread until the form closes, so the
        /// import waits on the user.
        /// </summary>
        private void OnDataConflict(object sender, DataConflictEventArgs e)
        {
            new MergeForm(iphone, e, ndResource).ShowDialog();
        }

        /// <summary>
        /// Returns true only when ImportContacts reports success and Sync has run. No device, no
        /// files, Cancel, Interrupt, a failed import or a caught exception all return false.
        /// </summary>
        public bool Import()
        {
            bool result = false;
            if (iphone != null && iphone.IsConnected == true)
            {
                // As in Export, one arguments object carries every report, and a handler's
                // Interrupt or Cancel is read back from it.
                SyncProgressEventArgs arg = new SyncProgressEventArgs(0, 0, "contact");
                SyncCompletedEventArgs comArg = new SyncCompletedEventArgs("contact");
                try
                {
                    //讀取資料
                    string[] vcardFiles = null;
                    // GetFiles with "*.vcf" lists only the top level of each folder.
                    if (Directory.Exists(tmpFolder))
                        vcardFiles = Directory.GetFiles(tmpFolder, "*.vcf");

                    string[] contactFiles = null;
                    if (Directory.Exists(tmpFolder + @"\Contact"))
                        contactFiles = Directory.GetFiles(tmpFolder + @"\Contact", "*.vcf");

                    // Files directly in tmpFolder are a fallback, used only when the Contact
                    // subfolder doesn't exist at all. If the subfolder exists but holds no .vcf
                    // files, its empty list wins and nothing is imported.
                    if (vcardFiles != null && vcardFiles.Length > 0 && contactFiles == null)
                        contactFiles = vcardFiles;

                    //轉換成內部Contact DataTransferObject
                    if (contactFiles != null && contactFiles.Length > 0)
                    {
                        string message = ndResource.Language.GetString("iPhoneSyncGuide.Message.ReadvCard");

                        // Cancel is cleared once before reading. A handler that sets it later
                        // stops persons from being collected, but reading and progress continue to
                        // the last file.
                        arg.Cancel = false;
                        arg.Total = contactFiles.Length;
                        arg.Text = string.Format(message, arg.Step, arg.Total);
                        if (_SyncProgress != null) _SyncProgress(this, arg);

                        List<ContactPerson> ContactPersonList = new List<ContactPerson>();
                        foreach (string vcardFile in contactFiles)
                        {
                            ContactPerson person = null;
                            // Any exception while reading or converting one file, including a file
                            // FromFile can't parse, drops only that person. The catch sets person
                            // to null, and progress still advances.
                            try
                            {
                                person = new ContactPerson();
                                vCardEx vcard = new vCardEx();
                                vcard.FromFile(vcardFile);
                                if (vcard.Name != null)
                                {
                                    person.FirstName = vcard.Name.FirstName;
                                    person.LastName = vcard.Name.LastName;
                                    person.Prefix = vcard.Name.HonorificPerfix;
                                    person.Suffix = vcard.Name.HonorificSuffix;
                                }
                                // Nicknames are joined with ',' and the trailing comma is cut off,
                                // so Bob and Rob give "Bob,Rob", the form Export splits.
                                if (vcard.NickNames.Count > 0)
                                {
                                    foreach (NickName nick in vcard.NickNames)
                                    {
                                        person.NickName += nick.Data;
                                        person.NickName += ",";
                                    }
                                    person.NickName = person.NickName.Substring(0, person.NickName.Length - 1);
                                }
                                if (string.IsNullOrEmpty(vcard.Organization) == false)
                                {
                                    // Text with ';' is split with empty entries removed.
                                    // "Acme;Sales" gives Organization Acme and Department Sales,
                                    // while ";Sales" leaves only "Sales", which becomes the
                                    // Organization. Parts after the second are ignored.
                                    if (vcard.Organization.Contains(";") == true)
                                    {
                                        string[] org = vcard.Organization.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (org.Length >= 2)
                                        {
                                            person.Organization = org[0];
                                            person.Department = org[1];
                                        }
                                        else
                                            person.Organization = org[0];
                                    }
                                    else
                                        person.Organization = vcard.Organization;
                                }
                                if (string.IsNullOrEmpty(vcard.Title) == false)
                                    person.JobTitle = vcard.Title;
                                // Each note is followed by "\r\n\r\n", and the last four
                                // characters, that final separator, are removed. Notes a and b
                                // become "a\r\n\r\nb".
                                if (vcard.Notes.Count > 0)
                                {
                                    foreach (var note in vcard.Notes)
                                    {
                                        person.Note += note.Data;
                                        person.Note += "\r\n\r\n";
                                    }
                                    person.Note = person.Note.Substring(0, person.Note.Length - 4);
                                }
                                // DateTime.MinValue means no birth date, so Birthday stays unset
                                // then.
                                if (vcard.BirthDate != DateTime.MinValue)
                                    person.Birthday = vcard.BirthDate;

                                if (vcard.EmailAddresses.Count > 0)
                                {
                                    foreach (EmailAddress email in vcard.EmailAddresses)
                                    {
                                        // Each email becomes its own PropertyDTO appended to
                                        // person.PropertyList, in the vCard's order.
                                        PropertyDTO prop = new PropertyDTO();
                                        prop.Property = PropertyTypes.EMail;
                                        prop.Value = email.Email;
                                        // Email types reverse Export's map, and Intenet goes back
                                        // to the Other key. Custom or any other type uses the
                                        // email's CustomType text as the label key.
                                        switch (email.EmailType)
                                        {
                                            case EmailAddressType_enum.Home: prop.LabelKey = "_$!<Home>!$_"; break;
                                            case EmailAddressType_enum.Work: prop.LabelKey = "_$!<Work>!$_"; break;
                                            case EmailAddressType_enum.Intenet: prop.LabelKey = "_$!<Other>!$_"; break;
                                            default: prop.LabelKey = email.CustomType; break;
                                        }
                                        person.PropertyList.Add(prop);
                                    }
                                }
                                if (vcard.PhoneNumbers.Count > 0)
                                {
                                    foreach (PhoneNumber number in vcard.PhoneNumbers)
                                    {
                                        PropertyDTO prop = new PropertyDTO();
                                        prop.Property = PropertyTypes.Phone;
                                        prop.Value = number.Number;
                                        switch (number.NumberType)
                                        {
                                            // Phone types map back to the keys Export used. Types
                                            // with no case here, Custom included, use the number's
                                            // CustomType as the label key.
                                            case PhoneNumberType_enum.Main: prop.LabelKey = "_$!<Main>!$_"; break;
                                            case PhoneNumberType_enum.Home: prop.LabelKey = "_$!<Home>!$_"; break;
                                            case PhoneNumberType_enum.Work: prop.LabelKey = "_$!<Work>!$_"; break;
                                            case PhoneNumberType_enum.Cellular: prop.LabelKey = "_$!<Mobile>!$_"; break;
                                            case PhoneNumberType_enum.Pager: prop.LabelKey = "_$!<Pager>!$_"; break;
                                            case PhoneNumberType_enum.FaxHome: prop.LabelKey = "_$!<HomeFAX>!$_"; break;
                                            case PhoneNumberType_enum.FaxWork: prop.LabelKey = "_$!<WorkFAX>!$_"; break;
                                            case PhoneNumberType_enum.otherFax: prop.LabelKey = "_$!<Other>!$_"; break;
                                            default: prop.LabelKey = number.CustomType; break;
                                        }
                                        person.PropertyList.Add(prop);
                                    }
                                }
                                if (vcard.Urls.Count > 0)
                                {
                                    foreach (Url url in vcard.Urls)
                                    {
                                        PropertyDTO prop = new PropertyDTO();
                                        prop.Property = PropertyTypes.Url;
                                        prop.Value = url.Data;
                                        // URL types map back to the keys Export used, with Default
                                        // returning to the HomePage key.
                                        switch (url.AddressType)
                                        {
                                            case UrlType_enum.Default: prop.LabelKey = "_$!<HomePage>!$_"; break;
                                            case UrlType_enum.Home: prop.LabelKey = "_$!<Home>!$_"; break;
                                            case UrlType_enum.Work: prop.LabelKey = "_$!<Work>!$_"; break;
                                            case UrlType_enum.Other: prop.LabelKey = "_$!<Other>!$_"; break;
                                            default: prop.LabelKey = url.CustomType; break;
                                        }
                                        person.PropertyList.Add(prop);
                                    }
                                }
                                if (vcard.Addresses.Count > 0)
                                {
                                    foreach (DeliveryAddress address in vcard.Addresses)
                                    {
                                        PropertyDTO prop = new PropertyDTO();
                                        prop.Property = PropertyTypes.Address;
                                        // Address types map back to the keys Export used; any
                                        // other type takes the address's CustomType as the key.
                                        switch (address.AddressType)
                                        {
                                            case DeliveryAddressType_enum.Home: prop.LabelKey = "_$!<Home>!$_"; break;
                                            case DeliveryAddressType_enum.Work: prop.LabelKey = "_$!<Work>!$_"; break;
                                            case DeliveryAddressType_enum.Main: prop.LabelKey = "_$!<Main>!$_"; break;
                                            case DeliveryAddressType_enum.Other: prop.LabelKey = "_$!<Other>!$_"; break;
                                            default: prop.LabelKey = address.CustomType; break;
                                        }
                                        // vCard address parts are renamed into the AddressDTO:
                                        // Locality becomes City, Region becomes State and
                                        // PostalCode becomes Zip.
                                        AddressDTO addr = new AddressDTO();
                                        addr.City = address.Locality;
                                        addr.Country = address.Country;
                                        addr.CountryCode = address.CountryCode;
                                        addr.State = address.Region;
                                        addr.Street = address.Street;
                                        addr.Zip = address.PostalCode;
                                        // When every structured field equals string.Empty, the
                                        // post office address is kept in City so its text still
                                        // reaches the device. A field that is null rather than
                                        // empty makes this test false.
                                        if (addr.City == string.Empty &&
                                            addr.Country == string.Empty &&
                                            addr.CountryCode == string.Empty &&
                                            addr.State == string.Empty &&
                                            addr.Street == string.Empty &&
                                            addr.Zip == string.Empty)
                                        {
                                            addr.City = address.PostOfficeAddress;
                                        }
                                        prop.Value = addr;
                                        person.PropertyList.Add(prop);
                                    }
                                }
                                // Default and Other both map to the Other key. The vCard label
                                // becomes the IM service and the address becomes the username.
                                foreach (IMAddress im in vcard.IMAddresses)
                                {
                                    PropertyDTO prop = new PropertyDTO();
                                    prop.Property = PropertyTypes.IM;
                                    switch (im.Type)
                                    {
                                        case IMType_enum.Home: prop.LabelKey = "_$!<Home>!$_"; break;
                                        case IMType_enum.Work: prop.LabelKey = "_$!<Work>!$_"; break;
                                        case IMType_enum.Other: prop.LabelKey = "_$!<Other>!$_"; break;
                                        case IMType_enum.Default: prop.LabelKey = "_$!<Other>!$_"; break;
                                        default: prop.LabelKey = im.CustomName; break;
                                    }
                                    IMDTO imdto = new IMDTO();
                                    imdto.Service = im.Label;
                                    imdto.Username = im.Address;
                                    prop.Value = imdto;
                                    person.PropertyList.Add(prop);
                                }
                                if (vcard.Dates.Count > 0)
                                {
                                    // Extra dates come back as Birthday-typed properties that hold
                                    // the DateTime value itself. Export later turns this value
                                    // into text and parses it.
                                    foreach (Date date in vcard.Dates)
                                    {
                                        PropertyDTO prop = new PropertyDTO();
                                        prop.Property = PropertyTypes.Birthday;
                                        prop.Value = date.DateValue;
                                        switch (date.DateType)
                                        {
                                            case DateType_enum.Anniversary: prop.LabelKey = "_$!<Anniversary>!$_"; break;
                                            case DateType_enum.Other: prop.LabelKey = "_$!<Other>!$_"; break;
                                            default: prop.LabelKey = date.CustomType; break;
                                        }
                                        person.PropertyList.Add(prop);
                                    }
                                }
                                if (string.IsNullOrEmpty(vcard.Category) == false)
                                    person.GroupName = vcard.Category;
                                // The one vCard photo is cloned three times, so the Unknown,
                                // Source and Thumbnail photos each own a separate Image.
                                if (vcard.Photo != null)
                                {
                                    person.Photo = new Photo();
                                    person.Photo.Format = PhotoFormats.Unknown;
                                    person.Photo.Data = (Image)vcard.Photo.Clone();
                                    person.Phote_Src = new Photo();
                                    person.Phote_Src.Format = PhotoFormats.Source;
                                    person.Phote_Src.Data = (Image)vcard.Photo.Clone();
                                    person.Photo_Thumbnail = new Photo();
                                    person.Photo_Thumbnail.Format = PhotoFormats.Thumbnail;
                                    person.Photo_Thumbnail.Data = (Image)vcard.Photo.Clone();
                                }
                            }
                            catch
                            {
                                person = null;
                            }

                            // Progress advances for each file whether or not it parsed. Interrupt
                            // returns false at once, without the completed event, while Cancel
                            // only stops persons from being collected.
                            arg.Step++;
                            arg.Text = string.Format(message, arg.Step, arg.Total);
                            if (_SyncProgress != null) _SyncProgress(this, arg);
                            if (arg.Interrupt) return false;
                            if (arg.Cancel == false && person != null)
                                ContactPersonList.Add(person);
                        }

                        // The import runs only without Cancel and with at least one person.
                        // Otherwise result stays false, and only the completed event follows.
                        if (arg.Cancel == false && ContactPersonList.Count > 0)
                        {
                            arg.Total = ContactPersonList.Count;
                            arg.Step = 0;

                            //初始化資料
                            AddressBookDB.GetInstance(iphone).Reload();
                            int success = 0;
                            int failure = 0;
                            // The handler is attached only for the duration of ImportContacts and
                            // then detached with an equal delegate, even when the import throws.
                            // Because AddressBookDB is reached through GetInstance, leaving it
                            // attached would add one more conflict dialog on each later import.
                            AddressBookDB.GetInstance(iphone).DataConflict += new EventHandler<DataConflictEventArgs>(OnDataConflict);
                            // isImport is always assigned before it is read, because an exception
                            // from ImportContacts skips the code that reads it.
                            bool isImport;
                            try
                            {
                                // ImportContacts reports through this callback, which sets Step
                                // and Total from its own counts. Returning false when Interrupt is
                                // set asks it to stop.
                                isImport = AddressBookDB.GetInstance(iphone).ImportContacts(ContactPersonList, out success, out failure, delegate(int current, int total, string text)
                                    {
                                        arg.Total = total;
                                        arg.Step = current;
                                        arg.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportContact"), arg.Step, arg.Total);
                                        if (_SyncProgress != null) _SyncProgress(this, arg);
                                        if (arg.Interrupt)
                                            return false;
                                        else
                                            return true;
                                    });
                            }
                            finally
                            {
                                AddressBookDB.GetInstance(iphone).DataConflict -= new EventHandler<DataConflictEventArgs>(OnDataConflict);
                            }
                            // Only a successful import is written back. Sync runs after the upload
                            // message and before result becomes true, so an exception from Sync
                            // leaves result false and is stored in LastErr.
                            if (isImport == true)
                            {
                                arg.Text = ndResource.Language.GetString("iPhoneSyncGuide.Message.UploadAddressBookDB");
                                if (_SyncProgress != null) _SyncProgress(this, arg);
                                AddressBookDB.GetInstance(iphone).Sync();
                                result = true;
                            }
                            else
                                result = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // As in Export, the exception is kept for SyncCompleted handlers, and Import
                    // returns false.
                    comArg.LastErr = e;
                }

                if (_SyncCompleted != null)
                {
                    _SyncCompleted(this, comArg);
                    Application.DoEvents();
                }
            }

            return result;
        }
    }
}
