// Stand-in for the device library's address book (PriviZo.Mobile.iPhone), which can't be had
// here: one per phone, it works on a copy of the phone's AddressBook.sqlitedb and
// AddressBookImages.sqlitedb, imports contacts into it, asking DataConflict what to do with a
// contact whose name is already there, and writes it back. It keeps to the fields a vCard
// carries, in the tables and columns the plug-in's ContactDB reads.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PriviZo.SDK.Utility;

namespace PriviZo.Mobile.iPhone
{
    public class AddressBookDB
    {
        private static Dictionary<iPhoneInterface, AddressBookDB> instances = new Dictionary<iPhoneInterface, AddressBookDB>();

        private iPhoneInterface phone;
        private string addressBook;
        private string images;

        private AddressBookDB(iPhoneInterface phone)
        {
            this.phone = phone;
        }

        public static AddressBookDB GetInstance(iPhoneInterface phone)
        {
            lock (instances)
            {
                AddressBookDB db;
                if (!instances.TryGetValue(phone, out db))
                {
                    db = new AddressBookDB(phone);
                    instances.Add(phone, db);
                }
                return db;
            }
        }

        public event EventHandler<DataConflictEventArgs> DataConflict;

        private string PhoneFolder
        {
            get { return "/private/var/" + (phone.VersionNumber >= 113 ? "mobile" : "root") + "/Library/AddressBook/"; }
        }

        /// <summary>
        /// Below version 400 the photos are kept in one ABImage table, a row a format.
        /// </summary>
        private bool OneImageTable
        {
            get { return phone.VersionNumber < 400; }
        }

        /// <summary>
        /// Takes a fresh copy of the phone's address book.
        /// </summary>
        public bool Reload()
        {
            addressBook = Path.GetTempFileName();
            images = Path.GetTempFileName();
            phone.DownFromPhone(PhoneFolder + "AddressBookImages.sqlitedb", images, null, null);
            return phone.DownFromPhone(PhoneFolder + "AddressBook.sqlitedb", addressBook, null, null);
        }

        /// <summary>
        /// Writes the copy back to the phone.
        /// </summary>
        public bool Sync()
        {
            phone.CopyToPhone(images, PhoneFolder + "AddressBookImages.sqlitedb", null, null);
            return phone.CopyToPhone(addressBook, PhoneFolder + "AddressBook.sqlitedb", null, null);
        }

        /// <summary>
        /// "_$!&lt;Home&gt;!$_" is shown as "Home"; a custom label as itself.
        /// </summary>
        public string LabelToTextMapping(string labelKey)
        {
            if (labelKey != null && labelKey.StartsWith("_$!<") && labelKey.EndsWith(">!$_"))
            {
                return labelKey.Substring(4, labelKey.Length - 8);
            }
            return labelKey ?? string.Empty;
        }

        /// <summary>
        /// Adds the contacts to the copy; false when the callback stops it.
        /// </summary>
        public bool ImportContacts(List<ContactPerson> list, out int success, out int failure, LoadContactProgressCallback callback)
        {
            success = 0;
            failure = 0;
            bool asked = false;
            ConflictHandleType answer = ConflictHandleType.Add;
            using (SQLiteConnection conn = Open(addressBook))
            using (SQLiteConnection imageConn = Open(images))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (callback != null && !callback(i + 1, list.Count, list[i].ToString()))
                    {
                        return false;
                    }
                    try
                    {
                        ContactPerson person = list[i];
                        long existing = Convert.ToInt64(Scalar(conn, "select ROWID from ABPerson where ifnull(First,'') = @p0 and ifnull(Last,'') = @p1",
                            person.FirstName ?? string.Empty, person.LastName ?? string.Empty) ?? -1L);
                        if (existing >= 0 && !asked)
                        {
                            DataConflictEventArgs args = new DataConflictEventArgs { SrcData = person, TagData = ReadPerson(conn, imageConn, existing), HandleType = ConflictHandleType.Add };
                            if (DataConflict != null)
                            {
                                DataConflict(this, args);
                            }
                            answer = args.HandleType;
                            asked = args.DoNotBother;
                            person = args.SrcData;
                        }
                        if (existing < 0 || answer == ConflictHandleType.Add)
                        {
                            AddPerson(conn, imageConn, person);
                        }
                        else if (answer == ConflictHandleType.Cover)
                        {
                            DeletePerson(conn, imageConn, existing);
                            AddPerson(conn, imageConn, person);
                        }
                        success++;
                    }
                    catch (Exception)
                    {
                        failure++;
                    }
                }
            }
            return true;
        }

        #region Reading
        private ContactPerson ReadPerson(SQLiteConnection conn, SQLiteConnection imageConn, long id)
        {
            ContactPerson person = new ContactPerson();
            person.ID = (int)id;
            using (SQLiteCommand cmd = Command(conn, "select * from ABPerson where ROWID = @p0", id))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                reader.Read();
                person.FirstName = Text(reader["First"]);
                person.LastName = Text(reader["Last"]);
                person.Organization = Text(reader["Organization"]);
                person.Department = Text(reader["Department"]);
                person.JobTitle = Text(reader["JobTitle"]);
                person.NickName = Text(reader["Nickname"]);
                person.Prefix = Text(reader["Prefix"]);
                person.Suffix = Text(reader["Suffix"]);
                person.Note = Text(reader["Note"]);
                long birthday;
                if (long.TryParse(Text(reader["Birthday"]), out birthday))
                {
                    person.Birthday = Common.GetPcTime(birthday);
                }
            }
            List<string> groups = new List<string>();
            using (SQLiteCommand cmd = Command(conn, "select g.Name from ABGroup g join ABGroupMembers m on g.ROWID = m.group_id where m.member_id = @p0", id))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    groups.Add(Text(reader[0]));
                }
            }
            person.GroupName = string.Join(",", groups.ToArray());
            using (SQLiteCommand cmd = Command(conn, "select v.UID, v.property, l.value, v.value from ABMultiValue v left join ABMultiValueLabel l on l.ROWID = v.label where v.record_id = @p0 order by v.UID", id))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    PropertyDTO property = new PropertyDTO { UID = Convert.ToInt32(reader[0]), Property = (PropertyTypes)Convert.ToInt32(reader[1]), LabelKey = Text(reader[2]) };
                    Dictionary<string, string> entries = ReadEntries(conn, property.UID);
                    switch (property.Property)
                    {
                        case PropertyTypes.Address:
                            property.Value = new AddressDTO { Street = Entry(entries, "street"), City = Entry(entries, "city"), Zip = Entry(entries, "zip"), State = Entry(entries, "state"), Country = Entry(entries, "country"), CountryCode = Entry(entries, "countrycode") };
                            break;
                        case PropertyTypes.IM:
                            property.Value = new IMDTO { Service = Entry(entries, "service"), Username = Entry(entries, "username") };
                            break;
                        case PropertyTypes.Birthday:
                            property.Value = Common.GetPcTime(long.Parse(Text(reader[3])));
                            break;
                        default:
                            property.Value = Text(reader[3]);
                            break;
                    }
                    person.PropertyList.Add(property);
                }
            }
            object photo = Scalar(imageConn, OneImageTable ? "select data from ABImage where record_id = @p0 and format = 2"
                : "select data from ABFullSizeImage where record_id = @p0", id);
            if (photo is byte[])
            {
                person.Photo = new Photo { Format = PhotoFormats.Original, Data = new Bitmap(new MemoryStream((byte[])photo)) };
            }
            return person;
        }

        private Dictionary<string, string> ReadEntries(SQLiteConnection conn, int uid)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            using (SQLiteCommand cmd = Command(conn, "select k.value, e.value from ABMultiValueEntry e join ABMultiValueEntryKey k on e.key = k.ROWID where e.parent_id = @p0", uid))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    entries[Text(reader[0]).ToLower()] = Text(reader[1]);
                }
            }
            return entries;
        }

        private static string Entry(Dictionary<string, string> entries, string key)
        {
            string value;
            return entries.TryGetValue(key, out value) ? value : string.Empty;
        }
        #endregion

        #region Writing
        private void AddPerson(SQLiteConnection conn, SQLiteConnection imageConn, ContactPerson person)
        {
            long now = Common.GetPhoneTime(DateTime.Now);
            Execute(conn, @"insert into ABPerson(First, Last, Organization, Department, JobTitle, Nickname, Prefix, Suffix, Note, Birthday,
                CompositeNameFallback, Kind, CreationDate, ModificationDate) values(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, 0, @p11, @p11)",
                Value(person.FirstName), Value(person.LastName), Value(person.Organization), Value(person.Department), Value(person.JobTitle),
                Value(person.NickName), Value(person.Prefix), Value(person.Suffix), Value(person.Note),
                person.Birthday.HasValue ? (object)Common.GetPhoneTime(person.Birthday.Value).ToString() : DBNull.Value,
                person.IsNoname() ? person.ToString() : (object)DBNull.Value, now);
            long id = conn.LastInsertRowId;

            Dictionary<PropertyTypes, int> identifiers = new Dictionary<PropertyTypes, int>();
            foreach (PropertyDTO property in person.PropertyList)
            {
                if (property.Value == null)
                {
                    continue;
                }
                int identifier;
                identifiers.TryGetValue(property.Property, out identifier);
                identifiers[property.Property] = identifier + 1;
                object value = property.Value is AddressDTO || property.Value is IMDTO ? DBNull.Value
                    : property.Value is DateTime ? (object)Common.GetPhoneTime((DateTime)property.Value).ToString() : property.Value.ToString();
                Execute(conn, "insert into ABMultiValue(record_id, property, identifier, label, value) values(@p0, @p1, @p2, @p3, @p4)",
                    id, (int)property.Property, identifier, RowId(conn, "ABMultiValueLabel", string.IsNullOrEmpty(property.LabelKey) ? "_$!<Other>!$_" : property.LabelKey), value);
                long uid = conn.LastInsertRowId;

                AddressDTO address = property.Value as AddressDTO;
                if (address != null)
                {
                    AddEntries(conn, uid, "Street", address.Street, "City", address.City, "ZIP", address.Zip, "State", address.State, "Country", address.Country, "CountryCode", address.CountryCode);
                }
                IMDTO im = property.Value as IMDTO;
                if (im != null)
                {
                    AddEntries(conn, uid, "service", im.Service, "username", im.Username);
                }
            }

            if (!string.IsNullOrEmpty(person.GroupName))
            {
                foreach (string name in person.GroupName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long group = Convert.ToInt64(Scalar(conn, "select ROWID from ABGroup where Name = @p0", name) ?? -1L);
                    if (group < 0)
                    {
                        Execute(conn, "insert into ABGroup(Name) values(@p0)", name);
                        group = conn.LastInsertRowId;
                    }
                    Execute(conn, "insert into ABGroupMembers(group_id, member_type, member_id) values(@p0, 0, @p1)", group, id);
                }
            }

            Photo photo = person.Photo ?? person.Phote_Src ?? person.Photo_Thumbnail;
            if (photo != null && photo.Data != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    photo.Data.Save(stream, ImageFormat.Png);
                    if (OneImageTable)
                    {
                        Execute(imageConn, @"insert into ABImage(record_id, format, crop_x, crop_y, crop_width, crop_height, data)
                            values(@p0, 2, 0, 0, @p1, @p2, @p3), (@p0, 0, 0, 0, @p1, @p2, @p3)", id, photo.Data.Width, photo.Data.Height, stream.ToArray());
                    }
                    else
                    {
                        Execute(imageConn, "insert into ABFullSizeImage(record_id, crop_x, crop_y, crop_width, data) values(@p0, 0, 0, @p1, @p2)", id, photo.Data.Width, stream.ToArray());
                        Execute(imageConn, "insert into ABThumbnailImage(record_id, format, data) values(@p0, 0, @p1)", id, stream.ToArray());
                    }
                }
            }
        }

        private void AddEntries(SQLiteConnection conn, long uid, params string[] keysAndValues)
        {
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(keysAndValues[i + 1]))
                {
                    Execute(conn, "insert into ABMultiValueEntry(parent_id, key, value) values(@p0, @p1, @p2)", uid, RowId(conn, "ABMultiValueEntryKey", keysAndValues[i]), keysAndValues[i + 1]);
                }
            }
        }

        private void DeletePerson(SQLiteConnection conn, SQLiteConnection imageConn, long id)
        {
            Execute(conn, @"delete from ABMultiValueEntry where parent_id in (select UID from ABMultiValue where record_id = @p0);
                delete from ABMultiValue where record_id = @p0; delete from ABGroupMembers where member_id = @p0;
                delete from ABPerson where ROWID = @p0;", id);
            Execute(imageConn, OneImageTable ? "delete from ABImage where record_id = @p0;"
                : "delete from ABFullSizeImage where record_id = @p0; delete from ABThumbnailImage where record_id = @p0;", id);
        }

        /// <summary>
        /// The ROWID of the value in a one-column table of names, added when it is missing.
        /// </summary>
        private static long RowId(SQLiteConnection conn, string table, string value)
        {
            object id = Scalar(conn, "select ROWID from " + table + " where value = @p0", value);
            if (id == null)
            {
                Execute(conn, "insert into " + table + "(value) values(@p0)", value);
                return conn.LastInsertRowId;
            }
            return Convert.ToInt64(id);
        }
        #endregion

        private static SQLiteConnection Open(string file)
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + file + ";Version=3");
            conn.Open();
            return conn;
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, params object[] values)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return cmd;
        }

        private static void Execute(SQLiteConnection conn, string sql, params object[] values)
        {
            using (SQLiteCommand cmd = Command(conn, sql, values))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private static object Scalar(SQLiteConnection conn, string sql, params object[] values)
        {
            using (SQLiteCommand cmd = Command(conn, sql, values))
            {
                object value = cmd.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        private static object Value(string text)
        {
            return string.IsNullOrEmpty(text) ? (object)DBNull.Value : text;
        }

        private static string Text(object value)
        {
            return value == null || value is DBNull ? string.Empty : value.ToString();
        }
    }
}
