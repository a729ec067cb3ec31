/*
 * Runs the contact backup end to end on folder-backed test phones. ContactSync exports the address
 * book as vCard files into a Contact folder, then imports them into the same phone or a cleared
 * one, and ContactDB reads the result back for the asserts. Merge dialogs that open during an
 * import are answered by FormDriver timers. Those timers are queued before Import starts, because
 * Import blocks while a dialog is up. xUnit builds a new class instance for each test, so every
 * test gets its own TestPhone, and Dispose releases it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using PriviZo.PDI.rfc2426;
using PriviZo.Windows.Controls;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class ContactTests : IDisposable
    {
        /// <summary>
        /// These are paths on the phone to the contact database and the contact-image database;
        /// phone.ToLocal gives the local file behind each one.
        /// </summary>
        private const string AddressBook = "/private/var/mobile/Library/AddressBook/AddressBook.sqlitedb";
        private const string Images = "/private/var/mobile/Library/AddressBook/AddressBookImages.sqlitedb";
        /// <summary>
        /// Owns every phone folder a test makes; Dispose below hands them back.
        /// </summary>
        private readonly TestPhone phones = new TestPhone();

        public void Dispose()
        {
            phones.Dispose();
        }

        /// <summary>
        /// Exports the phone's contacts into a fresh ItemContact folder and returns that folder;
        /// the tests read the vCards from its Contact subfolder.
        /// </summary>
        private string Export(FolderPhone phone)
        {
            string folder = phones.Folder("ItemContact");
            new ContactSync(phone, TestPhone.Resource, folder).Export();
            return folder;
        }

        /// <summary>
        /// Runs raw SQL against the phone's address book, to clear or seed tables before an export
        /// or import.
        /// </summary>
        private static void Execute(FolderPhone phone, string sql)
        {
            SyncJobTests.Execute(phone, AddressBook, sql);
        }

        /// <summary>
        /// Opens the address book together with its image database, so photos come back too, and
        /// disposes the database once the list is built.
        /// </summary>
        private static List<ContactPerson> Read(FolderPhone phone)
        {
            using (ContactDB db = new ContactDB(phone.ToLocal(AddressBook), phone.ToLocal(Images), phone))
            {
                return db.GetPersonDTOList(null);
            }
        }

        /// <summary>
        /// Gives the phone's first contact a 12 by 16 photo.
        /// </summary>
        private static void AddPhoto(FolderPhone phone)
        {
            using (ImageDB images = new ImageDB(phone.ToLocal(Images), phone))
            {
                // The bitmap is 16 high, and later tests check that height after a round trip to
                // tell that this photo survived.
                images.UpdatePhoto(1, new Photo { Format = PhotoFormats.Original, InnerWidth = 12, Data = new Bitmap(12, 16) });
            }
        }

        private static T Field<T>(Form form, string name)
        {
            // Reads a private instance field of a form by reflection; with a wrong name GetField
            // returns null, and the call then throws a NullReferenceException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void ContactsBackUpAsVCards()
        {
            // The source phone holds two people who are both named Carl Dahl; the second file gets
            // a (1) suffix, so neither card overwrites the other.
            FolderPhone source = phones.Make("source");
            string folder = Export(source);

            // The names are sorted, so the assert does not depend on the order the directory lists
            // them in.
            string[] files = Directory.GetFiles(Path.Combine(folder, "Contact")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "Anna Berg.vcf", "Carl Dahl(1).vcf", "Carl Dahl.vcf" }, files);
            vCardEx card = new vCardEx();
            card.FromFile(Path.Combine(folder, "Contact", "Anna Berg.vcf"));
            // Organization and department travel in one ORG value, separated by a semicolon.
            Assert.Equal("Acme;Sales", card.Organization);
            Assert.Equal("Friends", card.Category);
            Assert.Equal(PhoneNumberType_enum.Cellular, card.PhoneNumbers[0].NumberType);
            Assert.Equal("anna@acme.example", card.EmailAddresses[0].Email);
            Assert.Equal(UrlType_enum.Default, card.Urls[0].AddressType);
            Assert.Equal("Springfield", card.Addresses[0].Locality);
            Assert.Equal(new DateTime(1972, 1, 2, 8, 0, 0), card.BirthDate);

            // Read without an image database, the contacts keep their numbers and addresses.
            using (ContactDB db = new ContactDB(source.ToLocal(AddressBook), string.Empty, source))
            {
                ContactPerson anna = db.GetPersonDTOList(null).Single(p => p.FirstName == "Anna");
                Assert.Contains(anna.PropertyList, p => p.Property == PropertyTypes.Phone);
                Assert.Contains(anna.PropertyList, p => p.Property == PropertyTypes.Address);
            }
        }

        [Fact]
        public void ContactsRestoreIntoAnEmptyAddressBook()
        {
            string folder = Export(phones.Make("source"));
            FolderPhone target = phones.Make("target");
            // Every contact table, groups included, is emptied, so the import has nothing on the
            // phone to match against except cards it has already added.
            Execute(target, "delete from ABPerson; delete from ABMultiValue; delete from ABMultiValueEntry; delete from ABGroupMembers; delete from ABGroup;");

            // The second Carl Dahl clashes with the first one once that is in.
            FormDriver.WhenShown("MergeForm", carl => FormDriver.Click(carl, "nd_btn_Add_Click"));

            // Import blocks while MergeForm is modal; the timer queued above clicks Add, so the
            // second Carl comes in as a new person and the count reaches three.
            new ContactSync(target, TestPhone.Resource, folder).Import();

            List<ContactPerson> people = Read(target);
            Assert.Equal(3, people.Count);
            ContactPerson anna = people.Single(p => p.FirstName == "Anna");
            Assert.Equal("Acme", anna.Organization);
            Assert.Equal("Sales", anna.Department);
            Assert.Equal("Friends", anna.GroupName);
            Assert.Equal("Springfield", anna.PropertyList.Select(p => p.Value).OfType<AddressDTO>().Single().City);
            // The mobile label goes out in the card as a phone type and comes back as the phone's
            // own label key.
            Assert.Contains(anna.PropertyList, p => p.Property == PropertyTypes.Phone && (string)p.Value == "+1 555 0100" && p.LabelKey == "_$!<Mobile>!$_");
        }

        [Fact]
        public void MergeDialogMovesAFieldThenCoversAndSkipsTheRest()
        {
            // Mono draws a list's groups only with visual styles on, as the host turns them.
            Application.EnableVisualStyles();
            FolderPhone phone = phones.Make("phone");
            // The export happens after the photo is added, so the card carries it; the image
            // tables are then emptied, so the phone contact has no photo and the card's photo can
            // be moved in.
            AddPhoto(phone);
            string folder = Export(phone);
            // Changes one of Anna's values on the phone after the export, so the card and the
            // phone now differ and the import opens the merge dialog for her.
            Execute(phone, "update ABMultiValue set value = '+1 555 9999' where record_id = 1 and property = 3");
            SyncJobTests.Execute(phone, Images, "delete from ABFullSizeImage; delete from ABThumbnailImage;");
            List<string> titles = new List<string>();
            bool joined = false;
            Exception error = null;

            // Anna's dialog moves the card's phone number, organization and photo across, deletes
            // the target's home page, then clicks Cover. Carl's dialog, which opens from inside
            // Cover, is skipped with do-not-bother checked.
            FormDriver.WhenShown("MergeForm", anna =>
            {
                titles.Add(Field<Label>(anna, "lbl_Source_Name").Text);
                ListView source = Field<ListView>(anna, "lv_Source_Contact");
                ListView target = Field<ListView>(anna, "lv_Target_Contact");
                // The phone row is picked by its group, since its key is not known here; the
                // organization row is picked by its key.
                source.Items.Cast<ListViewItem>().Single(i => i.Group.Name == "PhoneNumber").Selected = true;
                source.Items["Organization"].Selected = true;
                Field<ndPictureItem>(anna, "pb_Source_Photo").Checked = true;
                // Moved rows join the target list and it still paints them. An error is kept for
                // the asserts, so the dialogs still close.
                System.Threading.ThreadExceptionEventHandler onError = (o, a) => error = a.Exception;
                Application.ThreadException += onError;
                try
                {
                    FormDriver.Click(anna, "nd_btn_Move_Click");
                    target.Refresh();
                    Application.DoEvents();
                }
                catch (TargetInvocationException e)
                {
                    error = e.InnerException;
                }
                Application.ThreadException -= onError;
                // After the move, every row in the target list must report that list as its owner.
                joined = target.Items.Cast<ListViewItem>().All(i => i.ListView == target);
                target.Items.Cast<ListViewItem>().Single(i => i.Group.Name == "HomePage").Selected = true;
                FormDriver.Click(anna, "nd_btn_Delete_Click");
                // This is registered before Cover is clicked, because Cover carries on with the
                // import and shows the next dialog.
                FormDriver.WhenShown("MergeForm", carl =>
                {
                    titles.Add(Field<Label>(carl, "lbl_Source_Name").Text);
                    Field<CheckBox>(carl, "cbDoNotBother").Checked = true;
                    FormDriver.Click(carl, "nd_btn_Skip_Click");
                });
                FormDriver.Click(anna, "nd_btn_Cover_Click");
            });
            new ContactSync(phone, TestPhone.Resource, folder).Import();

            Assert.Equal(new[] { "Anna Berg", "Carl Dahl" }, titles);
            Assert.Null(error);
            Assert.True(joined);
            List<ContactPerson> people = Read(phone);
            Assert.Equal(3, people.Count);
            string[] numbers = people.Single(p => p.FirstName == "Anna").PropertyList
                .Where(p => p.Property == PropertyTypes.Phone).Select(p => (string)p.Value).OrderBy(n => n).ToArray();
            // Both numbers are present: the moved number sits beside the phone's changed one.
            Assert.Equal(new[] { "+1 555 0100", "+1 555 9999" }, numbers);
            // The deleted home page is gone, so Cover wrote the target list as it was edited.
            Assert.DoesNotContain(people.Single(p => p.FirstName == "Anna").PropertyList, p => p.Property == PropertyTypes.Url);
            Assert.Equal("Acme", people.Single(p => p.FirstName == "Anna").Organization);
            // A height of 16 means this is the card's photo, brought in through the checked
            // picture.
            Assert.Equal(16, people.Single(p => p.FirstName == "Anna").Photo.Data.Height);
        }

        [Fact]
        public void ImageDBReadsUpdatesAndDeletesAPhoto()
        {
            FolderPhone phone = phones.Make("phone");
            using (ImageDB db = new ImageDB(phone.ToLocal(Images), phone))
            {
                Photo photo = new Photo { Format = PhotoFormats.Original, InnerWidth = 20, Data = new Bitmap(20, 30) };
                // Temp files are counted before and after the update to show that writing a photo
                // leaves none behind.
                int tempFiles = Directory.GetFiles(Path.GetTempPath()).Length;
                Assert.True(db.UpdatePhoto(1, photo));
                Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath()).Length);
                // The photo was written as Original and is read back as Source with the bitmap's
                // height of 30.
                Assert.Equal(30, db.GetPhoto(1, PhotoFormats.Source).Data.Height);

                Assert.True(db.DeletePhoto(1));
                // Once the photo is deleted, GetPhoto returns null.
                Assert.Null(db.GetPhoto(1, PhotoFormats.Source));
            }
        }

        /// <summary>
        /// Makes a target phone of the given version, empties its person and value tables, imports
        /// the folder and reads back what arrived. Groups are kept here, unlike in the
        /// empty-address-book test.
        /// </summary>
        private List<ContactPerson> RestoreIntoEmptyPhone(string folder, int version = 400)
        {
            FolderPhone target = phones.Make("target", version);
            Execute(target, "delete from ABPerson; delete from ABMultiValue; delete from ABMultiValueEntry; delete from ABGroupMembers;");
            new ContactSync(target, TestPhone.Resource, folder).Import();
            return Read(target);
        }

        [Fact]
        public void LabelsMapToCardTypesAndBack()
        {
            FolderPhone source = phones.Make("source");
            // Gives Anna an extra phone number, two extra emails and an extra dated value under
            // their own labels, and deletes everyone else, so the restore yields a single contact.
            Execute(source, @"insert into ABMultiValueLabel values('_$!<Assistant>!$_');
                insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 3, 1, 5, '+1 555 0101');
                insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 4, 1, 3, 'second@acme.example');
                insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 4, 2, 2, 'home@anna.example');
                insert into ABMultiValueLabel values('_$!<Anniversary>!$_');
                insert into ABMultiValue(record_id, property, identifier, label, value) values(1, 12, 0, 6, '700000000');
                delete from ABPerson where ROWID > 1;");
            AddPhoto(source);
            string folder = Export(source);

            ContactPerson anna = RestoreIntoEmptyPhone(folder).Single();

            // Returns the label key of the one property that has the given type and text; Single
            // throws if there is none or more than one.
            Func<PropertyTypes, string, string> label = (type, value) => anna.PropertyList.Single(p => p.Property == type && p.ToString() == value).LabelKey;
            Assert.Equal("_$!<Mobile>!$_", label(PropertyTypes.Phone, "+1 555 0100"));
            Assert.Equal("_$!<Assistant>!$_", label(PropertyTypes.Phone, "+1 555 0101"));
            Assert.Equal("_$!<Work>!$_", label(PropertyTypes.EMail, "anna@acme.example"));
            // Not every label comes back as a phone key: this one returns as the card's type text
            // WORK.
            Assert.Equal("WORK", label(PropertyTypes.EMail, "second@acme.example"));
            Assert.Equal("_$!<Home>!$_", label(PropertyTypes.EMail, "home@anna.example"));
            Assert.Equal("_$!<HomePage>!$_", label(PropertyTypes.Url, "http://acme.example"));
            Assert.Equal("_$!<Anniversary>!$_", label(PropertyTypes.Birthday, "2023-03-09"));
            Assert.Equal(16, anna.Photo.Data.Height);
            // The phone's work label key maps to its display text.
            Assert.Equal("Work", AddressBookDB.GetInstance(source).LabelToTextMapping("_$!<Work>!$_"));
        }

        [Fact]
        public void ContactPhotoBacksUpAndRestoresBelowVersion400()
        {
            // Both the source and the restore phone are made below version 400, which is the case
            // this test covers.
            FolderPhone source = phones.Make("source", 300);
            Execute(source, "delete from ABPerson where ROWID > 1;");
            AddPhoto(source);
            string folder = Export(source);

            ContactPerson anna = RestoreIntoEmptyPhone(folder, 300).Single();

            Assert.Equal(16, anna.Photo.Data.Height);
        }

        [Fact]
        public void CardsAreReadWithTheirJoinedAndSplitFieldsAndBadOnesSkipped()
        {
            string folder = phones.Folder("ItemContact");
            Directory.CreateDirectory(Path.Combine(folder, "Contact"));
            // A file that is not a card is skipped by the import, so only Eve arrives.
            File.WriteAllText(Path.Combine(folder, "Contact", "Broken.vcf"), "this is no card");
            // Eve's card repeats NICKNAME and NOTE, leaves the company part of ORG empty, and tags
            // a work fax and a plain internet email, to check how the import joins, splits and
            // maps these fields.
            File.WriteAllText(Path.Combine(folder, "Contact", "Eve.vcf"), string.Join("\r\n", new[] {
                "BEGIN:VCARD", "VERSION:3.0", "N:Stone;Eve;;;", "NICKNAME:Evie", "NICKNAME:E", "ORG:;Research",
                "NOTE:First", "NOTE:Second", "TEL;TYPE=WORK,FAX:+1 555 0400", "EMAIL;TYPE=INTERNET:eve@stone.example",
                "X-IM;X-SERVICE=\"Jabber\":eve@chat.example", "END:VCARD" }));

            ContactPerson eve = RestoreIntoEmptyPhone(folder).Single();

            // Repeated nicknames are joined with a comma; repeated notes are joined with a blank
            // line between them.
            Assert.Equal("Evie,E", eve.NickName);
            Assert.Equal("Research", eve.Organization);
            // With the company part empty, Research lands in Organization and Department stays
            // empty.
            Assert.Equal("", eve.Department);
            Assert.Equal("First\r\n\r\nSecond", eve.Note);
            Assert.Equal("_$!<WorkFAX>!$_", eve.PropertyList.Single(p => p.Property == PropertyTypes.Phone).LabelKey);
            // An email tagged only INTERNET gets the Other label.
            Assert.Equal("_$!<Other>!$_", eve.PropertyList.Single(p => p.Property == PropertyTypes.EMail).LabelKey);
            IMDTO im = (IMDTO)eve.PropertyList.Single(p => p.Property == PropertyTypes.IM).Value;
            // The service named in X-IM is kept and shown before the address.
            Assert.Equal("Jabber: eve@chat.example", im.ToString());
        }
    }
}
