// Stand-in for the device library's address book (PriviZo.Mobile.iPhone), which can't be had
// here: one per phone, it reads the phone's AddressBook.sqlitedb, imports contacts into it and
// writes it back.
using System;
using System.Collections.Generic;

namespace PriviZo.Mobile.iPhone
{
    public class AddressBookDB
    {
        private static Dictionary<iPhoneInterface, AddressBookDB> instances = new Dictionary<iPhoneInterface, AddressBookDB>();

        private iPhoneInterface phone;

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

        public bool Reload()
        {
            throw new NotSupportedException();
        }

        public bool ImportContacts(List<ContactPerson> list, out int success, out int failure, LoadContactProgressCallback callback)
        {
            throw new NotSupportedException();
        }

        public bool Sync()
        {
            throw new NotSupportedException();
        }

        public string LabelToTextMapping(string labelKey)
        {
            throw new NotSupportedException();
        }
    }
}
