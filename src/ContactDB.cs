/*
 * Reads an SQLite address-book database into ContactPerson objects and writes ContactPerson
 * objects back into it, with photos handled by a separate ImageDB opened on a second path. The
 * constructor opens one connection, and that connection is shared by every query helper and by
 * both directions of transfer until Dispose closes it. GetPersonDTOList runs one joined query
 * sorted by person ROWID and folds each run of rows with the same ROWID into one person, turning
 * rows into properties and fetching address and IM parts with extra queries. ImportContacts hands
 * each contact to AddPerson, which writes the person, properties, entry parts and group
 * memberships inside one transaction and writes photos after commit. In both loops, a progress
 * callback that returns false ends the work early.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using PriviZo.Mobile.iPhone;
using System.Drawing;
using PriviZo.SDK.Utility;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Progress hook shared by both loops: it is called once with 0 before any work and then with a
    /// running count against the total. Returning false stops the loop, so the caller gets the
    /// people read so far or false. GetPersonDTOList passes person.ToString() as pName, while
    /// ImportContacts always passes an empty string.
    /// </summary>
    public delegate bool LoadContactProgressCallback(int currentNumber, int totalNumber, string pName);
    /// <summary>
    /// Owns one open SQLite connection to the address book and an optional ImageDB, and both are
    /// released by Dispose. All SQL on the connection runs through the helper methods below or
    /// through Util, and every call uses the same connection.
    /// </summary>
    public sealed class ContactDB : IDisposable
    {
        #region Constructors
        /// <summary>
        /// This constructor should only be created with an absolution path
        /// </summary>
        /// <param name="connstr"></param>
        public ContactDB(string connstr,string imageConnStr,iPhoneInterface ndMobile)
            : base()
        {
            // Field initializers run before the constructor body, so the connection is still null
            // here and is always created and opened.
            if (addressBookConn == null)
            {
                // connstr is placed into the connection string as the data source, and Version=3
                // selects the SQLite 3 file format. If Open throws, the constructor throws, and no
                // ContactDB is produced.
                this.addressBookConn = new SQLiteConnection("Data Source=" + connstr + ";Version=3");
                this.addressBookConn.Open();
            }
            // With a null or empty image path imageDB stays null. Photo reads then fail inside
            // their own empty catch, and AddPerson skips photo writes.
            if (!string.IsNullOrEmpty(imageConnStr))
            {
                imageDB = new ImageDB(imageConnStr,ndMobile);
            }
        }
        #endregion

        #region Import Code

        /// <summary>
        /// Export all person into a PersonDTO list
        /// </summary>
        /// <returns></returns>
        public List<ContactPerson> GetPersonDTOList(LoadContactProgressCallback callback)
        {
            /**
            * Warining !!!
            * Here，The Group was out of join be use will make big amissunderstanding
            * so use sub-query in the future please avoid join sentence.
            * **/
            string querySql = @"select * from 
						(select B.Name as GroupName,B.ROWID as GroupID,A.* from
						(select * from [ABPerson]) as A 
						left join 
						(select * from [ABGroup] left join [abgroupmembers] on rowid = group_id) AS B
						on A.ROWID = B.member_id) as C
						left join [ABMultiValue] as D on C.ROWID = record_id
						order by ROWID DESC;";
            // The list is returned even when it is empty: when the query fails, when it finds no
            // rows, or when the first callback declines.
            List<ContactPerson> list = new List<ContactPerson>();
            // The query yields one row for each pairing of a person's group membership with one of
            // their multi-value rows. Left joins keep people who have no group or no multi-value,
            // giving them one row with nulls in those columns. Sorting by ROWID keeps each
            // person's rows next to each other, which the loop below needs, because it starts a
            // new person whenever ROWID changes. ExecuteQuery swallows errors and returns an empty
            // table, so a failing query gives an empty list rather than an exception.
            DataTable dt = ExecuteQuery(querySql);
            if (dt != null && dt.Rows.Count > 0)
            {
                int personId;
                // -1 means no person has been started yet. Rows whose ROWID reads as -1 are
                // skipped entirely, so they never match this value.
                int currentPersonId = -1;
                int count = 0;
                ContactPerson person = null;
                // Holds the GroupID text of the current person's first row. Only rows with the
                // same GroupID add properties, so multi-values repeated once per group are taken
                // only once. Example: a person in groups 3 and 5 with two phones gives four rows,
                // and only the two rows with GroupID "3" add phones. A person with no group reads
                // an empty string on every row, so every row matches.
                string tempGroupId = string.Empty;
                // The total shown to the callback is the number of ABPerson rows, counted
                // separately from the joined result.
                querySql = "select count(*) from [ABPerson]";
                DataTable cdt = ExecuteQuery(querySql);
                if (cdt!=null && cdt.Rows.Count ==1)
                {
                    // If the count query fails or returns an unexpected shape, the total stays 0
                    // while the loop still runs.
                    count = GetValue<int>(cdt.Rows[0][0], 0);
                }
                int progressCount = 0;
                if (callback != null)
                {
                    // Lets the caller cancel before any row is processed. In that case the empty
                    // list is returned.
                    if (!callback(0, count, ""))
                    {
                        return list;
                    }
                }
                foreach (DataRow personRow in dt.Rows)
                {
                    // Any exception while handling one row skips only that row (see the catch
                    // below). A person already added to the list stays there, including any
                    // properties added before the failure.
                    try
                    {
                        // GetValue gives -1 when the value is null, DBNull or cannot be converted
                        // to int.
                        personId = GetValue<int>(personRow["ROWID"], -1);
                        if (personId != -1)
                        {
                            // This row repeats a person already built. Only its group name is
                            // merged here; the property step after this if/else still runs for it.
                            if (personId == currentPersonId)
                            {
                                string groupName = GetValue<string>(personRow["GroupName"], string.Empty);
                                if (groupName.Length > 0)
                                {
                                    // A name already in the comma list is not appended again;
                                    // the list is compared name by name, so a name that is only
                                    // part of a longer one is still added.
                                    if (Array.IndexOf(person.GroupName.Split(','), groupName) < 0)
                                    {
                                        // Joins names with commas and no spaces. Example: "Family"
                                        // followed by "Work" gives "Family,Work".
                                        person.GroupName = person.GroupName + (person.GroupName.Length > 0 ? "," : "") + groupName;
                                    }
                                }
                            }
                            else
                            {
                                // A new ROWID starts a new person. Every column read below comes
                                // from this first row only.
                                currentPersonId = personId;
                                person = new ContactPerson();
                                person.ID = personId;
                                // The first row's group name starts the comma list, and its
                                // GroupID becomes the filter for which later rows add properties.
                                person.GroupName = GetValue<string>(personRow["GroupName"], string.Empty);
                                tempGroupId = GetValue<string>(personRow["GroupID"], string.Empty);
                                person.LastName = GetValue<string>(personRow["Last"], string.Empty);
                                person.FirstName = GetValue<string>(personRow["First"], string.Empty);
                                person.MiddleName = GetValue<string>(personRow["Middle"], string.Empty);
                                person.FirstPhonetic = GetValue<string>(personRow["FirstPhonetic"], string.Empty);
                                person.MiddlePhonetic = GetValue<string>(personRow["MiddlePhonetic"], string.Empty);
                                person.LastPhonetic = GetValue<string>(personRow["LastPhonetic"], string.Empty);
                                person.Organization = GetValue<string>(personRow["Organization"], string.Empty);
                                person.Department = GetValue<string>(personRow["Department"], string.Empty);
                                person.Note = GetValue<string>(personRow["Note"], string.Empty);
                                // Kind defaults to 0 when the column is null or not numeric.
                                person.Kind = GetValue<int>(personRow["Kind"], 0);
                                person.JobTitle = GetValue<string>(personRow["JobTitle"], string.Empty);
                                person.NickName = GetValue<string>(personRow["NickName"], string.Empty);
                                person.Prefix = GetValue<string>(personRow["Prefix"], string.Empty);
                                person.Suffix = GetValue<string>(personRow["Suffix"], string.Empty);
                                person.CompositeNameFallback = GetValue<string>(personRow["CompositeNameFallback"], string.Empty);
                                // A database null comes back as DBNull, not null. Its text is
                                // empty, so TryParse fails and Birthday keeps its default value.
                                if (personRow["Birthday"] != null)
                                {
                                    long bt;
                                    // Only a whole integer parses here; text with a fractional
                                    // part leaves Birthday unset. The number is turned into a
                                    // DateTime by Common.GetPcTime.
                                    if (long.TryParse(personRow["Birthday"].ToString(), out bt))
                                    {
                                        person.Birthday = Common.GetPcTime(bt);
                                    }
                                }
                                // The same DBNull and parse rules apply to the creation and
                                // modification times.
                                if (personRow["CreationDate"] != null)
                                {
                                    long ct;
                                    if (long.TryParse(personRow["CreationDate"].ToString(), out ct))
                                    {
                                        person.CreationTime = Common.GetPcTime(ct);
                                    }
                                }

                                if (personRow["ModificationDate"] != null)
                                {
                                    long ct;
                                    if (long.TryParse(personRow["ModificationDate"].ToString(), out ct))
                                    {
                                        person.LastModificationTime = Common.GetPcTime(ct);
                                    }
                                }
                                // Progress counts people, not rows. The callback sees the new
                                // person's ToString().
                                progressCount++;
                                if (callback != null)
                                {
                                    if (!callback(progressCount, count, person.ToString()))
                                    {
                                        // On cancel, the current person is not added, and the list
                                        // holds only the people finished before it.
                                        return list;
                                    }
                                }
                                // The person is added before its later rows are read. The rows
                                // that follow change this same object while it is already in the
                                // list.
                                list.Add(person);
                            }
                            // Each row whose GroupID text equals the first row's GroupID text
                            // becomes one property. This includes the first row itself.
                            if (GetValue<string>(personRow["GroupID"], string.Empty) == tempGroupId)
                            {
                                // For a person with no multi-value row, these columns are null:
                                // UID becomes -1, Label becomes 0 and Property falls back to
                                // SinglePhone. That row then takes the DBNull branch below and
                                // adds a property whose Value is not set here.
                                PropertyDTO pro = new PropertyDTO();
                                pro.UID = GetValue<int>(personRow["UID"], -1);
                                pro.Label = GetValue<int>(personRow["label"], 0);
                                pro.Property = (PropertyTypes)GetValue<int>(personRow["Property"], (int)PropertyTypes.SinglePhone);
                                // Looks up the label text for the row number. The result is empty
                                // when the label row is missing or the query fails.
                                pro.LabelKey = GetLabelValue(pro.Label);
                                if (!(personRow["value"] is System.DBNull))
                                {
                                    switch (pro.Property)
                                    {
                                        case PropertyTypes.Birthday:
                                            // The "as" cast gives null when the stored value is
                                            // not text, and Value is then left unset. Everything
                                            // from the first dot on is dropped before parsing, so
                                            // "123456789.5" parses as 123456789.
                                            string timestr = personRow["value"] as string;
                                            if (!string.IsNullOrEmpty(timestr))
                                            {
                                                int index = timestr.IndexOf('.');
                                                if (index > -1)
                                                {
                                                    timestr = timestr.Substring(0, index);
                                                }
                                                long linetimes;
                                                if (long.TryParse(timestr, out linetimes))
                                                {
                                                    pro.Value = Common.GetPcTime(linetimes);
                                                }
                                            }
                                            break;
                                        case PropertyTypes.SinglePhone:
                                            // Phone numbers are kept exactly as stored, with no
                                            // reformatting.
                                            string phNumber = GetValue<string>(personRow["value"], string.Empty);
                                            pro.Value = phNumber;
                                            break;
                                        case PropertyTypes.Address:
                                            try
                                            {
                                                // Address parts are not in the value column. They
                                                // are rows in ABMultiValueEntry whose parent_id is
                                                // this multi-value's UID, and each row is named by a
                                                // key from ABMultiValueEntryKey.
                                                string addresssql = "SELECT A.*,B.value as keyvalue FROM ABMultiValueEntry as A LEFT join [ABMultiValueEntryKey] as B On A.[key] = B.rowid where A.parent_id = " + pro.UID;
                                                DataTable dtAdd = ExecuteQuery(addresssql);
                                                // With no part rows, Value is left unset and no
                                                // AddressDTO is made.
                                                if (dtAdd != null && dtAdd.Rows.Count > 0)
                                                {
                                                    AddressDTO address = new AddressDTO();
                                                    foreach (DataRow row in dtAdd.Rows)
                                                    {
                                                        // Key names are matched in lower case, so "ZIP" and
                                                        // "zip" both fill Zip. A DBNull key gives an empty
                                                        // string, and keys with no case are ignored.
                                                        switch (row["keyvalue"].ToString().ToLower())
                                                        {
                                                            case "street":
                                                                address.Street = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "state":
                                                                address.State = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "zip":
                                                                address.Zip = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "city":
                                                                address.City = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "countrycode":
                                                                address.CountryCode = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "country":
                                                                address.Country = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                        }
                                                    }
                                                    pro.Value = address;
                                                }
                                            }
                                            catch
                                            {
                                                // Any failure in the lookup leaves an empty string
                                                // as the value instead of an AddressDTO.
                                                pro.Value = string.Empty;
                                            }
                                            break;
                                        case PropertyTypes.IM:
                                            try
                                            {
                                                // IM data uses the same parent_id lookup as
                                                // addresses, but only the username and service keys
                                                // are kept.
                                                string addresssql = "SELECT A.*,B.value as keyvalue FROM ABMultiValueEntry as A LEFT join [ABMultiValueEntryKey] as B On A.[key] = B.rowid where A.parent_id = " + pro.UID;
                                                DataTable dtAdd = ExecuteQuery(addresssql);
                                                if (dtAdd != null && dtAdd.Rows.Count > 0)
                                                {
                                                    IMDTO im = new IMDTO();
                                                    foreach (DataRow row in dtAdd.Rows)
                                                    {
                                                        switch (row["keyvalue"].ToString().ToLower())
                                                        {
                                                            case "username":
                                                                im.Username = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                            case "service":
                                                                im.Service = GetValue<string>(row["value"], string.Empty);
                                                                break;
                                                        }
                                                    }
                                                    pro.Value = im;
                                                }
                                            }
                                            catch
                                            {
                                                // As with addresses, a failed lookup leaves an empty
                                                // string as the value.
                                                pro.Value = string.Empty;
                                            }
                                            break;
                                        default:
                                            // Every other property type keeps the raw value
                                            // converted to text, or an empty string when it cannot
                                            // be converted.
                                            pro.Value = GetValue<string>(personRow["value"], string.Empty);
                                            break;
                                    }
                                }
                                else
                                {
                                    // Address and IM parts live in entry rows rather than in the
                                    // value column, so they are looked up even when the value is
                                    // null. For any other type with a null value, Value is not
                                    // set.
                                    if (pro.Property == PropertyTypes.Address)
                                    {
                                        try
                                        {
                                            string addresssql = "SELECT A.*,B.value as keyvalue FROM ABMultiValueEntry as A LEFT join [ABMultiValueEntryKey] as B On A.[key] = B.rowid where A.parent_id = " + pro.UID;
                                            DataTable dtAdd = ExecuteQuery(addresssql);
                                            if (dtAdd != null && dtAdd.Rows.Count > 0)
                                            {
                                                AddressDTO address = new AddressDTO();
                                                foreach (DataRow row in dtAdd.Rows)
                                                {
                                                    switch (row["keyvalue"].ToString().ToLower())
                                                    {
                                                        case "street":
                                                            address.Street = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "state":
                                                            address.State = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "zip":
                                                            address.Zip = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "city":
                                                            address.City = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "countrycode":
                                                            address.CountryCode = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "country":
                                                            address.Country = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                    }
                                                }
                                                pro.Value = address;
                                            }
                                        }
                                        catch
                                        {
                                            pro.Value = string.Empty;
                                        }
                                    }
                                    else if (pro.Property == PropertyTypes.IM)
                                    {
                                        try
                                        {
                                            string addresssql = "SELECT A.*,B.value as keyvalue FROM ABMultiValueEntry as A LEFT join [ABMultiValueEntryKey] as B On A.[key] = B.rowid where A.parent_id = " + pro.UID;
                                            DataTable dtAdd = ExecuteQuery(addresssql);
                                            if (dtAdd != null && dtAdd.Rows.Count > 0)
                                            {
                                                IMDTO im = new IMDTO();
                                                foreach (DataRow row in dtAdd.Rows)
                                                {
                                                    switch (row["keyvalue"].ToString().ToLower())
                                                    {
                                                        case "username":
                                                            im.Username = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                        case "service":
                                                            im.Service = GetValue<string>(row["value"], string.Empty);
                                                            break;
                                                    }
                                                }
                                                pro.Value = im;
                                            }
                                        }
                                        catch
                                        {
                                            pro.Value = string.Empty;
                                        }
                                    }
                                }
                                #region Image
                                // The property is added before the three photo reads, so a
                                // contact without photos, or without an image database, keeps it.
                                // The photos are also fetched again for every row of the person.
                                person.PropertyList.Add(pro);
                                // GetPhoto is called with the three formats, and the results go to
                                // Photo, Phote_Src and Photo_Thumbnail; AddPerson writes these
                                // fields back under the same formats. When imageDB is null, the
                                // NullReferenceException is swallowed and the photos stay unset.
                                try
                                {
                                    person.Photo = imageDB.GetPhoto(person.ID, PhotoFormats.Source);
                                    person.Phote_Src = imageDB.GetPhoto(person.ID, PhotoFormats.Normal);
                                    person.Photo_Thumbnail = imageDB.GetPhoto(person.ID, PhotoFormats.Thumbnail);
                                }
                                catch
                                {
                                }
                                #endregion
                            }
                        }
                    }
                    catch
                    {
                        // Skips to the next row. The current person stays the same, so that
                        // person's remaining rows still merge into it.
                        continue;
                    }
                }
            }
            // People appear in the order of the sorted query, one entry for each distinct ROWID
            // that was read.
            return list;
        }

        /// <summary>
        /// Import a contact list to phone
        /// </summary>
        /// <param name="contactList"></param>
        /// <param name="version"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool ImportContacts(List<ContactPerson> contactList, int version,
            LoadContactProgressCallback callback)
        {
            // False when any person could not be written; the others are still written.
            bool result = true;
            // A null or empty list returns true at once and never calls the callback.
            if (contactList != null && contactList.Count > 0)
            {
                if (callback != null)
                {
                    // Declining at the start writes nothing and reports false.
                    if (!callback(0, contactList.Count, ""))
                    {
                        return false;
                    }
                }
                if (this.addressBookConn != null)
                {
                    int progress = 0;
                    foreach (ContactPerson person in contactList)
                    {
                        // The count is raised before the write, so the callback sees the number of
                        // the person about to be written. If it declines at k, persons 1 to k-1
                        // are already committed and the method returns false.
                        progress++;
                        if (callback != null)
                        {
                            if (!callback(progress, contactList.Count, ""))
                            {
                                return false;
                            }
                        }
                        // A failed person does not stop the loop. It only turns the final result
                        // to false.
                        if (!AddPerson(person, version))
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// create a person copy to phone
        /// </summary>
        /// <param name="person"></param>
        private bool AddPerson(ContactPerson person, int version)
        {
            // Without a connection there is no transaction to open, so the person is reported as
            // not written.
            if (this.addressBookConn == null)
            {
                return false;
            }
            person.MakeCompositeNameFallback();
            // Statements for this person run on the same connection while the transaction is open.
            // An exception before Commit reaches the catch, which rolls back this person's rows;
            // people written earlier are not affected.
            SQLiteTransaction st = this.addressBookConn.BeginTransaction();
            try
            {
                string sql = string.Empty;
                int elementID = -1;
                #region ABPerson
                #region Extend Properties
                // Column names and values are built in parallel strings. Each non-empty text field
                // adds "Name," and "'value',", and the fixed Kind and date columns at the end
                // close both lists. Example: with only FirstName "Ann" set, the result is INSERT
                // INTO ABPerson(First,Kind,CreationDate,ModificationDate) VALUES('Ann',0,t,t).
                string fieldNames = "INSERT INTO ABPerson(";
                string fieldValues = " VALUES(";

                if (!string.IsNullOrEmpty(person.FirstName))
                {
                    fieldNames = fieldNames + "First,";
                    // Every text value passes through Util.ReplaceSQL and is then wrapped in
                    // single quotes.
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.FirstName) + "',";
                }
                if (!string.IsNullOrEmpty(person.LastName))
                {
                    fieldNames = fieldNames + "Last,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.LastName) + "',";
                }
                if (!string.IsNullOrEmpty(person.MiddleName))
                {
                    fieldNames = fieldNames + "Middle,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.MiddleName) + "',";
                }
                if (!string.IsNullOrEmpty(person.FirstPhonetic))
                {
                    fieldNames = fieldNames + "FirstPhonetic,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.FirstPhonetic) + "',";
                }
                if (!string.IsNullOrEmpty(person.MiddlePhonetic))
                {
                    fieldNames = fieldNames + "MiddlePhonetic,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.MiddlePhonetic) + "',";
                }
                if (!string.IsNullOrEmpty(person.LastPhonetic))
                {
                    fieldNames = fieldNames + "LastPhonetic,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.LastPhonetic) + "',";
                }
                if (!string.IsNullOrEmpty(person.Organization))
                {
                    fieldNames = fieldNames + "Organization,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.Organization) + "',";
                }
                if (!string.IsNullOrEmpty(person.Department))
                {
                    fieldNames = fieldNames + "Department,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.Department) + "',";
                }
                if (!string.IsNullOrEmpty(person.Note))
                {
                    fieldNames = fieldNames + "Note,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.Note) + "',";
                }
                if (!string.IsNullOrEmpty(person.JobTitle))
                {
                    fieldNames = fieldNames + "JobTitle,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.JobTitle) + "',";
                }
                if (!string.IsNullOrEmpty(person.NickName))
                {
                    fieldNames = fieldNames + "NickName,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.NickName) + "',";
                }
                if (!string.IsNullOrEmpty(person.Prefix))
                {
                    fieldNames = fieldNames + "Prefix,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.Prefix) + "',";
                }
                if (!string.IsNullOrEmpty(person.Suffix))
                {
                    fieldNames = fieldNames + "Suffix,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.Suffix) + "',";
                }
                // A null birthday is left out. So is one whose formatted text equals this fixed
                // date string; any other birthday is written as the quoted text of
                // Common.GetPhoneTime.
                if (person.Birthday != null && person.Birthday.Value.ToString("yyyy-MM-dd HH:mm:ss") != "4501-01-01 00:00:00")
                {
                    fieldNames = fieldNames + "Birthday,";
                    fieldValues = fieldValues + "'" + Common.GetPhoneTime(person.Birthday.Value).ToString() + "',";
                }

                #endregion

                // CompositeNameFallback is written only when IsNoname is true, and then it is set
                // to person.ToString(). A fallback value read from the database is not written
                // back by itself.
                if (person.IsNoname())
                {
                    fieldNames = fieldNames + "CompositeNameFallback,";
                    fieldValues = fieldValues + "'" + Util.ReplaceSQL(person.ToString()) + "',";
                }
                // For version 200 and above, ABPerson rows also get StoreId 0. The same threshold
                // adds StoreID to new ABGroup rows further down.
                if (version >= 200)
                {
                    fieldNames = fieldNames + "StoreId,";
                    fieldValues = fieldValues + "0,";
                }
                fieldNames = fieldNames + "Kind,CreationDate,ModificationDate)";
                // Kind is always 0. Creation and modification times both come from DateTime.Now,
                // read by two separate calls.
                fieldValues = fieldValues + "0," + Common.GetPhoneTime(DateTime.Now) + "," + Common.GetPhoneTime(DateTime.Now) + ")";
                sql = fieldNames + fieldValues;
                // Properties, entries and groups are written only when the person insert reports
                // an affected row. Otherwise this block is skipped, the transaction is committed
                // and the method returns true.
                if (Util.ExecuteNoneQuery(this.addressBookConn, sql) > 0)
                {
                    // The new person's ROWID is taken from the counter that SQLite keeps for
                    // ABPerson in sqlite_sequence. Because that counter is read on the same
                    // connection right after the insert, it gives the value just assigned.
                    sql = "SELECT seq FROM sqlite_sequence WHERE name = 'ABPerson'";
                    elementID = Util.ExecuteAndGetId(this.addressBookConn, sql);
                    if (elementID != -1)
                    {
                        // The caller's ContactPerson gets the new ID. Every row written below
                        // links to elementID.
                        person.ID = elementID;
                        #region multiValue insert
                        if (person.PropertyList != null && person.PropertyList.Count > 0)
                        {
                            foreach (PropertyDTO pro in person.PropertyList)
                            {
                                // Properties without a value are skipped. This includes the
                                // placeholder property that GetPersonDTOList adds for a person
                                // with no multi-value rows.
                                if (pro.Value == null)
                                {
                                    continue;
                                }
                                string label = pro.LabelKey;
                                if (string.IsNullOrEmpty(label))
                                {
                                    // An empty label key is replaced with this fixed label text
                                    // before it is looked up.
                                    label = "_$!<Other>!$_";
                                }
                                // Looks up the label's ROWID and adds the label first if it does
                                // not exist yet. If adding the label fails, labelValue stays -1
                                // and the row is still written with it.
                                int labelValue = Util.ExecuteAndGetId(this.addressBookConn, "select ROWID from ABMultiValueLabel where value = '" + Util.ReplaceSQL(label) + "'");
                                if (labelValue == -1)
                                {
                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueLabel Values('" + Util.ReplaceSQL(label) + "')") > 0)
                                    {
                                        labelValue = Util.ExecuteAndGetId(this.addressBookConn, "select ROWID from ABMultiValueLabel where value = '" + Util.ReplaceSQL(label) + "'");
                                    }
                                }
                                // The stored label is rewritten with the ROWID found or created in
                                // this database.
                                pro.Label = labelValue;
                                // identifier counts up per person and per property type. A result
                                // of -1 is treated as no earlier row and starts at 0; otherwise
                                // the next number follows the largest, so three phones get 0, 1
                                // and 2.
                                int identifier = Util.ExecuteAndGetId(this.addressBookConn, "SELECT MAX(identifier) FROM ABMultiValue where record_id = " + elementID + " and property = " + (int)pro.Property);

                                if (identifier == -1)
                                {
                                    identifier = 0;
                                }
                                else
                                {
                                    identifier = identifier + 1;
                                }
                                string multiValueSql = "INSERT INTO ABMultiValue(record_id,property,identifier,label,value) VALUES(";
                                multiValueSql = multiValueSql + elementID + ",";
                                multiValueSql = multiValueSql + (int)pro.Property + ",";
                                multiValueSql = multiValueSql + identifier + ",";
                                multiValueSql = multiValueSql + labelValue + ",";
                                if (pro.Property == PropertyTypes.Birthday)
                                {
                                    try
                                    {
                                        // A birthday value that converts to a DateTime is stored
                                        // as phone time text. If the conversion throws, the
                                        // value's own text is stored instead.
                                        multiValueSql = multiValueSql + "'" + Common.GetPhoneTime(Convert.ToDateTime(pro.Value)) + "')";
                                    }
                                    catch
                                    {
                                        multiValueSql = multiValueSql + "'" + Util.ReplaceSQL(pro.Value.ToString()) + "')";
                                    }
                                }
                                else if (pro.Property == PropertyTypes.Address)
                                {
                                    // Address rows store an empty value, and the parts are written
                                    // to ABMultiValueEntry after the row exists.
                                    multiValueSql = multiValueSql + "'')";
                                }
                                else
                                {
                                    multiValueSql = multiValueSql + "'" + Util.ReplaceSQL(pro.Value.ToString()) + "')";
                                }
                                if (Util.ExecuteNoneQuery(this.addressBookConn, multiValueSql) > 0)
                                {
                                    // The new row's UID is taken as the largest UID in the whole
                                    // table. Its entry rows and phone digits are linked to that
                                    // number.
                                    int multiValueId = Util.ExecuteAndGetId(this.addressBookConn, "SELECT MAX(UID) FROM ABMultiValue");
                                    if (multiValueId != -1)
                                    {
                                        pro.UID = multiValueId;
                                        //if im
                                        if (pro.Property == PropertyTypes.IM)
                                        {
                                            IMDTO imdto = null;
                                            // A value that is not an IMDTO, such as the empty
                                            // string left by a failed read, skips this property's
                                            // entries. The ABMultiValue row already inserted for
                                            // it stays.
                                            try { imdto = (IMDTO)pro.Value; }
                                            catch { continue; }
                                            if (imdto != null)
                                            {
                                                string service = imdto.Service;
                                                string username = imdto.Username;
                                                if (!string.IsNullOrEmpty(service))
                                                {
                                                    // Each entry key is looked up by name in
                                                    // ABMultiValueEntryKey and created when missing. If
                                                    // creating it fails, the entry is still written with
                                                    // key -1.
                                                    int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "service" + "'");
                                                    if (keyvalue == -1)
                                                    {
                                                        if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "service" + "')") > 0)
                                                        {
                                                            keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "service" + "'");
                                                        }
                                                    }
                                                    // Entry rows are positional: parent UID, key ROWID,
                                                    // value text. Their insert results are not checked,
                                                    // so a failed entry does not stop the person.
                                                    sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(service) + "')";
                                                    Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                                }
                                                if (!string.IsNullOrEmpty(username))
                                                {
                                                    int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "username" + "'");
                                                    if (keyvalue == -1)
                                                    {
                                                        if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "username" + "')") > 0)
                                                        {
                                                            keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "username" + "'");
                                                        }
                                                    }
                                                    sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(username) + "')";
                                                    Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                                }
                                            }
                                        }
                                        //if Address
                                        if (pro.Property == PropertyTypes.Address)
                                        {
                                            AddressDTO addressdto = null;
                                            // The value is not null here, so the cast either
                                            // succeeds or throws. A throw skips this property's
                                            // address parts and moves on to the next property.
                                            try { addressdto = (AddressDTO)pro.Value; }
                                            catch { continue; }
                                            if (!string.IsNullOrEmpty(addressdto.Street))
                                            {
                                                // Address key names are written capitalised
                                                // ("Street", "City", "ZIP", and so on).
                                                // GetPersonDTOList compares them in lower case, so
                                                // they read back into the same fields.
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "Street" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "Street" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "Street" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.Street) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }
                                            if (!string.IsNullOrEmpty(addressdto.City))
                                            {
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "City" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "City" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "City" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.City) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }
                                            if (!string.IsNullOrEmpty(addressdto.Zip))
                                            {
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "ZIP" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "ZIP" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "ZIP" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.Zip) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }

                                            if (!string.IsNullOrEmpty(addressdto.State))
                                            {
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "State" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "State" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "State" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.State) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }
                                            if (!string.IsNullOrEmpty(addressdto.CountryCode))
                                            {
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "CountryCode" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "CountryCode" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "CountryCode" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.CountryCode) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }
                                            if (!string.IsNullOrEmpty(addressdto.Country))
                                            {
                                                int keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "Country" + "'");
                                                if (keyvalue == -1)
                                                {
                                                    if (Util.ExecuteNoneQuery(this.addressBookConn, "Insert into ABMultiValueEntryKey Values('" + "Country" + "')") > 0)
                                                    {
                                                        keyvalue = Util.ExecuteAndGetId(this.addressBookConn, "Select ROWID From ABMultiValueEntryKey Where value ='" + "Country" + "'");
                                                    }
                                                }
                                                sql = "INSERT INTO ABMultiValueEntry VALUES(" + multiValueId + "," + keyvalue + ",'" + Util.ReplaceSQL(addressdto.Country) + "')";
                                                Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                            }
                                        }
                                        if (pro.Property == PropertyTypes.SinglePhone)
                                        {

                                            // Every phone value also gets a row in ABPhoneLastFour
                                            // under the same UID.
                                            string phoneobj = pro.Value.ToString();
                                            // Values shorter than 5 characters are stored whole,
                                            // and longer ones keep their last four characters.
                                            // Examples: "5551234" gives "1234", "12345" gives
                                            // "2345" and "123" stays "123".
                                            string lastFour = phoneobj.Length < 5 ? phoneobj : phoneobj.Substring(phoneobj.Length - 4, 4);
                                            sql = "INSERT INTO ABPhoneLastFour VALUES(" + multiValueId + ",'" + Util.ReplaceSQL(lastFour) + "')";
                                            Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                        }
                                    }
                                }
                            }

                        }
                        #endregion
                        if (!string.IsNullOrEmpty(person.GroupName))
                        {
                            // The comma list is split with empty entries removed, so
                            // "Work,,Family" names two groups.
                            string[] groupsName = person.GroupName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string name in groupsName)
                            {
                                #region Add To Group
                                int groupId = -1;
                                // A group is looked up by exact name and created if missing. If
                                // creating it fails, groupId stays -1 and no membership is written
                                // for that name.
                                if (!Util.ExecuteHasData(this.addressBookConn, "select * from ABGroup where name = '" + Util.ReplaceSQL(name) + "'"))
                                {
                                    string createGroupSql = "insert into ABGroup(name) values( '" + Util.ReplaceSQL(name) + "')";
                                    //phone 2.0.0
                                    if (version >= 200)
                                    {
                                        createGroupSql = "insert into ABGroup(name,StoreID) values( '" + Util.ReplaceSQL(name) + "',0)";
                                    }
                                    if (Util.ExecuteNoneQuery(this.addressBookConn, createGroupSql) > 0)
                                    {
                                        groupId = Util.ExecuteAndGetId(this.addressBookConn, "select ROWID from ABGroup where name = '" + Util.ReplaceSQL(name) + "'");
                                    }
                                }
                                else
                                {
                                    groupId = Util.ExecuteAndGetId(this.addressBookConn, "select ROWID from ABGroup where name = '" + Util.ReplaceSQL(name) + "'");
                                }
                                if (groupId != -1)
                                {
                                    // The membership row uses member_type 0 and the new person's
                                    // ROWID. A name listed twice in GroupName gives two membership
                                    // rows.
                                    sql = "INSERT INTO ABGroupMembers(group_id,member_type,member_id) Values(" + groupId + ",0," + elementID + ")";
                                    Util.ExecuteNoneQuery(this.addressBookConn, sql);
                                }
                                #endregion
                            }
                        }
                    }
                }
                #endregion
                // The transaction ends here. Photos are written afterwards through ImageDB, so a
                // photo failure cannot undo the person rows that were just committed.
                st.Commit();
                if (imageDB != null)
                {
                    // Photos go under elementID. That ID is -1 when the ROWID lookup after the
                    // insert did not return one.
                    if (person.Photo != null)
                    {
                        // Each photo's Format is set to its slot before it is stored, so the
                        // ImageDB gets Source, Normal and Thumbnail in the same mapping that the
                        // read side uses.
                        person.Photo.Format = PhotoFormats.Source;
                        imageDB.UpdatePhoto(elementID, person.Photo);
                    }
                    if (person.Phote_Src != null)
                    {
                        person.Phote_Src.Format = PhotoFormats.Normal;
                        imageDB.UpdatePhoto(elementID, person.Phote_Src);
                    }
                    if (person.Photo_Thumbnail != null)
                    {
                        person.Photo_Thumbnail.Format = PhotoFormats.Thumbnail;
                        imageDB.UpdatePhoto(elementID, person.Photo_Thumbnail);
                    }
                }
                return true;
            }
            catch
            {
                // Reached from any exception thrown inside the try, including one from the photo
                // writes after Commit. Only this person is reported as failed.
                st.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Turns a label ROWID into its text, using the first column of the first matching row. It
        /// returns an empty string when there is no row or when the query fails.
        /// </summary>
        private string GetLabelValue(int labelRowId)
        {
            string value = string.Empty;
            string sql = "Select value from ABMultiValueLabel where ROWID = " + labelRowId;
            DataTable dt = ExecuteQuery(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                value = dt.Rows[0][0].ToString();
            }
            return value;
        }
        #endregion
        #region Database Operators
        /// <summary>
        /// Converts a database value to T with Convert.ChangeType. Null, DBNull or a failed
        /// conversion give defaultValue cast to T. Examples: GetValue&lt;int&gt;("12", -1) gives
        /// 12, GetValue&lt;int&gt;("x", -1) gives -1, and GetValue&lt;string&gt;(3L, "") gives "3".
        /// defaultValue must already be a T, otherwise the cast in the catch throws to the caller.
        /// </summary>
        private T GetValue<T>(object DBData, object defaultValue)
        {
            try
            {
                if (DBData == null || DBData is System.DBNull)
                {
                    return (T)defaultValue;
                }
                return (T)Convert.ChangeType(DBData, typeof(T));
            }
            catch
            {
                return (T)defaultValue;
            }
        }

        /// <summary>
        /// Returns the affected row count from SQLite. If the command throws, the exception is
        /// swallowed and -1 is returned.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            int result = -1;
            using (SQLiteCommand dbCmd = new SQLiteCommand(sql, this.addressBookConn))
            {
                try
                {
                    result = dbCmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the first column of the first row as an int. It returns -1 when there is no row,
        /// the text is empty, or parsing fails. ExecuteReader is called outside the try, so an SQL
        /// error throws to the caller.
        /// </summary>
        public int ExecuteAndGetId(string sql)
        {
            int result = -1;
            SQLiteCommand dbCmd = new SQLiteCommand(sql, this.addressBookConn);
            IDataReader dbReader = dbCmd.ExecuteReader();
            try
            {
                if (dbReader.Read())
                {
                    string strID = dbReader[0].ToString();
                    if (!string.IsNullOrEmpty(strID))
                    {
                        result = int.Parse(strID.Trim());
                    }
                }
            }
            catch { }
            finally
            {
                dbReader.Close();
                dbReader.Dispose();
                dbCmd.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Collects the first column of every row as an int and skips empty values. A parse failure
        /// ends the loop and returns the numbers read before it.
        /// </summary>
        public List<int> ExecuteAndGetIdList(string sql)
        {
            List<int> result = new List<int>();
            SQLiteCommand dbCmd = new SQLiteCommand(sql, this.addressBookConn);
            IDataReader dbReader = dbCmd.ExecuteReader();
            try
            {
                while (dbReader.Read())
                {
                    string strID = dbReader[0].ToString();
                    if (!string.IsNullOrEmpty(strID))
                    {
                        result.Add(int.Parse(strID.Trim()));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                dbReader.Close();
                dbReader.Dispose();
                dbCmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// True when the query returns at least one row. The rows themselves are not read.
        /// </summary>
        public bool CheckHasData(string sql)
        {
            bool result = false;
            SQLiteCommand dbCmd = new SQLiteCommand(sql, this.addressBookConn);
            IDataReader dbReader = dbCmd.ExecuteReader();
            try
            {
                if (dbReader.Read())
                {
                    result = true;
                }
            }
            catch
            {
            }
            finally
            {
                dbReader.Close();
                dbReader.Dispose();
                dbCmd.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Fills a new DataTable with the query result. Any error is swallowed and the table comes
        /// back empty or partly filled, never null.
        /// </summary>
        public DataTable ExecuteQuery(string sql)
        {
            SQLiteDataAdapter dbAdapter = null;
            DataTable result = new DataTable();
            try
            {
                dbAdapter = new SQLiteDataAdapter(sql, this.addressBookConn);
                dbAdapter.Fill(result);
            }
            catch
            {
            }
            finally
            {
                if (dbAdapter != null)
                {
                    dbAdapter.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an open reader. The caller owns it and must close it before other work can rely
        /// on the connection.
        /// </summary>
        public IDataReader ExecuteReader(string sql)
        {
            SQLiteCommand dbCmd = new SQLiteCommand(sql, this.addressBookConn);
            return dbCmd.ExecuteReader();
        }
        #endregion

        /// <summary>
        /// The connection is closed first and the image database is disposed only after that. If
        /// Close throws, imageDB is not disposed, and all exceptions here are swallowed.
        /// </summary>
        public void Dispose()
        {
            if (this.addressBookConn != null)
            {
                try
                {
                    this.addressBookConn.Close();
                    if (imageDB != null)
                    {
                        imageDB.Dispose();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// The single connection used by every query in the class. It is opened in the constructor
        /// and closed only by Dispose.
        /// </summary>
        private SQLiteConnection addressBookConn = null;

        /// <summary>
        /// Null when the constructor gets no image path. Reads then skip photos through their
        /// catch, and AddPerson checks for null before writing photos.
        /// </summary>
        private ImageDB imageDB = null;
    }
}
