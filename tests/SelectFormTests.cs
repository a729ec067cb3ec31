/*
 * Runs the whole backup and restore through SelectForm on test phones, with FormDriver timers
 * acting as the user at the browser, wizard, merge and message dialogs. Each dialog is shown
 * modally from inside a call such as Backup, Restore or a button handler, so its answer must be
 * queued with WhenShown before that call. A restore is judged by what lands on the target phone:
 * files, database rows and the messages shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class SelectFormTests : IDisposable
    {
        private const string AddressBook = "/private/var/mobile/Library/AddressBook/AddressBook.sqlitedb";
        private const string Recordings = "/private/var/mobile/Media/Recordings";
        private readonly TestPhone phones = new TestPhone();

        public void Dispose()
        {
            phones.Dispose();
        }

        /// <summary>
        /// The OK on the browser is queued before the Add-path click, because that click opens the
        /// browser modally and returns only once it is answered.
        /// </summary>
        private static void AddPath(SelectForm form, string path)
        {
            FormDriver.WhenShown("iPhoneBrowser", browser =>
            {
                ((iPhoneBrowser)browser).txt_Path.Text = path;
                FormDriver.Click(browser, "btn_Ok_Click");
            });
            FormDriver.Click(form, "btnAddPath_Click");
        }

        [Fact]
        public void BackUpEverythingThenRestoreItThroughTheWizard()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            // The target lacks the recordings and books folders, so the restore has to create
            // them.
            Directory.Delete(target.ToLocal(Recordings), true);
            Directory.Delete(target.ToLocal("/private/var/mobile/Media/Books"), true);
            string zip = Path.Combine(phones.Work, "backup.zip");

            using (SelectForm form = new SelectForm(source, TestPhone.Resource))
            {
                form.Show();
                // The folder and the single file become two custom items, Custom1 and Custom2 in
                // the zip.
                AddPath(form, Recordings + "/2024");
                AddPath(form, Recordings + "/memo.txt");
                Assert.True(form.Backup(zip));
            }

            string unzipped = phones.Folder("unzipped");
            ZipHelper.unzip(zip, unzipped);
            // Each item writes its own folder in the zip; custom files sit under UserDefine, and
            // the single-file item also carries a PageFile.xml.
            foreach (string file in new[] { "ItemSMS/sms.dat", "ItemCallHistory/callhistory.dat", "ItemNote/note.dat",
                "ItemCalendar/calendar.dat", "ItemBook/UserDefine/Sample.epub", "ItemContact/Contact/Anna Berg.vcf",
                "Custom1/UserDefine/memo2.txt", "Custom2/UserDefine/memo.txt", "Custom2/PageFile.xml" })
            {
                Assert.True(File.Exists(Path.Combine(unzipped, file)), file);
            }

            // With people and values emptied, the contact import adds all three people, and the
            // duplicate Carl is answered with Add.
            SyncJobTests.Execute(target, AddressBook, "delete from ABPerson; delete from ABMultiValue;");
            // The wizard's first Next starts the restore.
            FormDriver.WhenShown("iPhoneImportForm", wizard => FormDriver.Click(wizard, "btnNext_Click"));
            FormDriver.WhenShown("MergeForm", carl => FormDriver.Click(carl, "nd_btn_Add_Click"));
            using (FormDriver.MessageAnswerer messages = new FormDriver.MessageAnswerer())
            using (SelectForm form = new SelectForm(target, TestPhone.Resource))
            {
                form.Show();
                form.Restore(zip);
                Assert.Contains(messages.Texts, m => m.Contains("The restore has finished."));
            }

            // The file from the backed-up folder returns under that folder with its text
            // unchanged.
            Assert.Equal("Second memo\n", File.ReadAllText(target.ToLocal(Recordings + "/2024/memo2.txt")));
            Assert.True(File.Exists(target.ToLocal(Recordings + "/memo.txt")));
            Assert.True(File.Exists(target.ToLocal("/private/var/mobile/Media/Books/Sample.epub")));
            Assert.Equal(4, SyncJobTests.Query(target, target.CommonPath.Notes_DB, "select ztitle from znote").Rows.Count);
            Assert.Equal(3, SyncJobTests.Query(target, "/private/var/mobile/Library/SMS/sms.db", "select text from message").Rows.Count);
            Assert.Equal(3, SyncJobTests.Query(target, AddressBook, "select First from ABPerson").Rows.Count);
        }

        [Fact]
        public void ClosingTheWizardWhileItRestoresStopsTheRestoreBeforeTheWizardCloses()
        {
            FolderPhone phone = phones.Make("phone");
            string backup = phones.Folder("backup");
            // The backup holds a single custom item, which the restore is still working on when
            // the close comes.
            new CustomSync(phone, TestPhone.Resource, phones.Folder("backup/Custom1"), Recordings, true).Export();
            string zip = Path.Combine(phones.Work, "backup.zip");
            ZipHelper.PackFiles(zip, backup);
            bool stillOpen = false;

            // The user closes the window as soon as the restore has begun.
            FormDriver.WhenShown("iPhoneImportForm", wizard =>
            {
                // A 1 ms timer fires as soon as the message loop runs inside Next, which is while
                // the restore is going.
                Timer close = new Timer { Interval = 1 };
                close.Tick += delegate
                {
                    close.Dispose();
                    wizard.Close();
                    // This is read right after Close: the wizard must still be visible, because it
                    // waits for the restore to stop first.
                    stillOpen = wizard.Visible;
                };
                close.Start();
                FormDriver.Click(wizard, "btnNext_Click");
            });
            using (FormDriver.MessageAnswerer messages = new FormDriver.MessageAnswerer())
            using (SelectForm form = new SelectForm(phone, TestPhone.Resource))
            {
                form.Show();
                form.Restore(zip);
                Assert.True(stillOpen);
                // No message box appears at all, neither the finish message nor an error.
                Assert.Empty(messages.Texts);
            }
        }

        [Fact]
        public void RestoreRefusesAFileThatIsNotAZipOrIsDamaged()
        {
            FolderPhone phone = phones.Make("phone");
            string text = Path.Combine(phones.Work, "backup.zip");
            // One file is plain text; the other is a real backup whose first entry is damaged
            // after packing.
            File.WriteAllText(text, "no zip");
            string backup = phones.Folder("backup");
            new NoteSync(phone, TestPhone.Resource, phones.Folder("backup/ItemNote")).Export();
            string damaged = Path.Combine(phones.Work, "damaged.zip");
            ZipHelper.PackFiles(damaged, backup);
            ZipHelperTests.DamageFirstEntry(damaged);
            // A wizard opened on a refused file is closed again, so the test ends.
            using (Timer closeWizard = new Timer { Interval = 50 })
            using (FormDriver.MessageAnswerer messages = new FormDriver.MessageAnswerer())
            using (SelectForm form = new SelectForm(phone, TestPhone.Resource))
            {
                // Closes any wizard that a refused file still opens, so that Restore can return.
                closeWizard.Tick += delegate
                {
                    foreach (Form wizard in Application.OpenForms.OfType<iPhoneImportForm>().ToList())
                    {
                        wizard.Close();
                    }
                };
                closeWizard.Start();
                form.Show();
                form.Restore(text);
                form.Restore(damaged);
                // Each refused file gets the same text in one message.
                Assert.Equal(new[] { "This file is not a backup file.", "This file is not a backup file." }, messages.Texts);
            }
        }

        [Fact]
        public void BooksBackUpAndRestoreWithTheirModes()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string books = "/private/var/mobile/Media/Books";
            Directory.Delete(target.ToLocal(books), true);
            string folder = phones.Folder("ItemBook");
            string output = string.Empty;
            // Sets the book's mode to 640 on the source before the export; the restore must bring
            // back the same mode.
            source.ExecuteCmd("SetAttribute", "0\t" + books + "/Sample.epub\t640\n", ref output);

            Assert.True(new BooksSync(source, TestPhone.Resource, folder).Export());
            Assert.True(new BooksSync(target, TestPhone.Resource, folder).Import());

            Assert.Equal("A sample book.\n", File.ReadAllText(target.ToLocal(books + "/Sample.epub")));
            target.ExecuteCmd("GetAttribute", books + "/Sample.epub\n", ref output);
            // Only the end of the attribute line is checked, and it must hold the 640 that was set
            // on the source.
            Assert.EndsWith("\t640\t0\n", output);
        }
    }
}
