/*
 * Round-trip tests for the web backup sync jobs. Most tests build a source and a target sample
 * phone with TestPhone, and seed or clear rows in a phone's SQLite databases through Query and
 * Execute. A job's Export then writes into a backup folder, a second job's Import reads that
 * folder onto the target, and the target's database or files are checked. The notes, messages,
 * call history, calendar and custom-folder jobs are covered, along with duplicate skipping, key
 * counters, rollback, cancel callbacks and attribute batching. Export has to run before Import
 * because Import reads only what Export left in the shared folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PriviZo.Mobile.iPhone;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own TestPhone work
    /// folder, and Dispose deletes it afterwards.
    /// </summary>
    public class SyncJobTests : IDisposable
    {
        private readonly TestPhone phones = new TestPhone();

        public void Dispose()
        {
            phones.Dispose();
        }

        /// <summary>
        /// ToLocal maps the phone path to its file inside the sample phone folder, which is then
        /// opened as a version 3 SQLite database. Every result row is loaded into the DataTable
        /// before the using block closes the connection, so the table is still readable after
        /// return.
        /// </summary>
        internal static DataTable Query(FolderPhone phone, string phonePath, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + phone.ToLocal(phonePath) + ";Version=3"))
            {
                conn.Open();
                DataTable table = new DataTable();
                new SQLiteDataAdapter(sql, conn).Fill(table);
                return table;
            }
        }

        /// <summary>
        /// The tests pass several semicolon-separated statements in one call, to clear or change a
        /// few tables at once.
        /// </summary>
        internal static void Execute(FolderPhone phone, string phonePath, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + phone.ToLocal(phonePath) + ";Version=3"))
            {
                conn.Open();
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void NotesBackUpAndRestore()
        {
            // The target already has notes at z_pk 1 and 2, which is why the imported notes are
            // rows 2 and 3 here and why later tests look above z_pk 2.
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemNote");

            Assert.True(new NoteSync(source, TestPhone.Resource, folder).Export());
            Assert.True(File.Exists(Path.Combine(folder, "note.dat")));
            Assert.True(new NoteSync(target, TestPhone.Resource, folder).Import());

            // The cast makes the creation date come back as a long, so it compares equal to
            // 700000000L; the join pairs each note with its body through zowner.
            DataTable notes = Query(target, target.CommonPath.Notes_DB, "select ztitle, zcontent, cast(zcreationdate as integer) as created from znote join znotebody on znote.z_pk = zowner order by znote.z_pk");
            Assert.Equal(4, notes.Rows.Count);
            Assert.Equal("Ideas", notes.Rows[2]["ztitle"]);
            Assert.Equal("Milk, bread and eggs", notes.Rows[3]["zcontent"]);
            // Shopping was made at 700000000 and changed at 700000500.
            Assert.Equal(700000000L, notes.Rows[3]["created"]);
        }

        [Fact]
        public void MessagesBackUpAndRestore()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemSMS");
            string smsDb = "/private/var/mobile/Library/SMS/sms.db";
            // With the target's message, group and member tables emptied, every row after Import
            // comes from the backup: three messages and two groups.
            Execute(target, smsDb, "delete from message; delete from msg_group; delete from group_member;");

            Assert.True(new SMSSync(source, TestPhone.Resource, folder).Export());
            Assert.True(new SMSSync(target, TestPhone.Resource, folder).Import());

            DataTable messages = Query(target, smsDb, "select address, text, group_id from message order by date");
            Assert.Equal(3, messages.Rows.Count);
            Assert.Equal("Lunch today?", messages.Rows[2]["text"]);
            Assert.Equal(2, Query(target, smsDb, "select * from msg_group").Rows.Count);
        }

        [Fact]
        public void CallHistoryBackUpAndRestoreAddsOnlyNewCalls()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemCallHistory");
            // The other calls stay on the target, so the three rows expected below show that
            // Import restored the deleted call without duplicating the calls still there.
            Execute(target, target.CommonPath.CallHistory_DB, "delete from call where address = '+15550300'");

            Assert.True(new CallHistorySync(source, TestPhone.Resource, folder).Export());
            Assert.True(new CallHistorySync(target, TestPhone.Resource, folder).Import());

            DataTable calls = Query(target, target.CommonPath.CallHistory_DB, "select address, duration from call order by date");
            Assert.Equal(3, calls.Rows.Count);
            Assert.Equal(120L, calls.Rows[2]["duration"]);
        }

        [Fact]
        public void CalendarBackUpAndRestore()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemCalendar");
            string calendarDb = "/private/var/mobile/Library/Calendar/Calendar.sqlitedb";
            // With every calendar table emptied, alarms and repeat rules included, imported events
            // have nothing on the target to match against.
            Execute(target, calendarDb, "delete from Event; delete from Calendar; delete from OccurrenceCache; delete from Recurrence; delete from Alarm;");

            // Both report false whatever happens; the result shows in the files.
            new CalendarSync(source, TestPhone.Resource, folder).Export();
            Assert.True(File.Exists(Path.Combine(folder, "calendar.dat")));
            new CalendarSync(target, TestPhone.Resource, folder).Import();

            Assert.Equal("Home", Query(target, calendarDb, "select title from Calendar").Rows[0][0]);
            string times = "select summary, start_date, end_date from Event order by start_date";
            DataTable events = Query(target, calendarDb, times);
            DataTable sourceEvents = Query(source, calendarDb, times);
            Assert.Equal(3, events.Rows.Count);
            Assert.Equal("Dentist", events.Rows[0][0]);
            // Comparing whole rows of summary, start and end shows that the dates survive the
            // round trip, not only the titles.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(sourceEvents.Rows[i].ItemArray, events.Rows[i].ItemArray);
            }

            // Restored into the phone it came from, every event is already there.
            new CalendarSync(source, TestPhone.Resource, folder).Import();
            // A count that is still three means the second Import found each event already present
            // and added none.
            Assert.Equal(3, Query(source, calendarDb, times).Rows.Count);

            // A backup that can't be written is an error.
            CalendarSync missing = new CalendarSync(source, TestPhone.Resource, Path.Combine(phones.Work, "missing"));
            Exception error = null;
            // Export's return value cannot signal failure, so the error is read from LastErr in
            // SyncCompleted; the backup path points at a folder that was never created.
            missing.SyncCompleted += (o, e) => error = e.LastErr;
            missing.Export();
            Assert.IsType<IOException>(error);
        }

        [Fact]
        public void CustomFolderBackUpAndRestoreKeepsOwnerAndMode()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("Custom1");
            string recordings = "/private/var/mobile/Media/Recordings";
            // With the whole folder gone, Import has to recreate it, its nested subfolder
            // included, and write every file.
            Directory.Delete(target.ToLocal(recordings), true);

            // Import is given no phone folder, so the place to restore to has to come from the
            // backup that Export wrote, PageFile.xml among it.
            Assert.True(new CustomSync(source, TestPhone.Resource, folder, recordings, true).Export());
            Assert.True(File.Exists(Path.Combine(folder, "PageFile.xml")));
            Assert.True(new CustomSync(target, TestPhone.Resource, folder).Import());

            Assert.Equal("Second memo\n", File.ReadAllText(target.ToLocal(recordings + "/2024/memo2.txt")));
            string output = string.Empty;
            // GetAttribute takes one phone path per line and answers one tab-separated line per
            // path; only the last two fields are checked.
            target.ExecuteCmd("GetAttribute", recordings + "/memo.txt\n", ref output);
            Assert.EndsWith("\t600\t0\n", output);
        }

        [Fact]
        public void NotesBelowVersion400SkipNotesWhoseTextIsThere()
        {
            // At version 300 both phones use the older Note and note_bodies tables instead of the
            // znote tables used at 400.
            FolderPhone source = phones.Make("source", 300);
            FolderPhone target = phones.Make("target", 300);
            // After the round trip the target holds only its own note plus this new one, so a note
            // whose text is already there is not copied again.
            Execute(source, source.CommonPath.Notes_DB, "insert into Note(creation_date, title, summary, modification_date) values(700050000, 'New', 'Fresh', 700050000); insert into note_bodies values(2, 'Fresh text')");
            string folder = phones.Folder("ItemNote");

            new NoteSync(source, TestPhone.Resource, folder).Export();
            new NoteSync(target, TestPhone.Resource, folder).Import();

            DataTable notes = Query(target, target.CommonPath.Notes_DB, "select title, data, creation_date from Note join note_bodies on Note.ROWID = note_id order by Note.ROWID");
            Assert.Equal(new[] { "Old note", "New" }, notes.Rows.Cast<DataRow>().Select(r => (string)r["title"]).ToArray());
            Assert.Equal(700050000L, notes.Rows[1]["creation_date"]);
        }

        [Fact]
        public void NotesTakeKeysAfterTheCountersAndAdvanceThem()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            // With the counters at 10 and 12, the two imported notes take z_pk 11 and 12, and
            // their bodies take 13 and 14. Each counter is then left at the last key used: 12 and
            // 14.
            Execute(target, target.CommonPath.Notes_DB, "update Z_PRIMARYKEY set Z_MAX = 10 where Z_ENT = 3; update Z_PRIMARYKEY set Z_MAX = 12 where Z_ENT = 4");
            string folder = phones.Folder("ItemNote");

            new NoteSync(source, TestPhone.Resource, folder).Export();
            new NoteSync(target, TestPhone.Resource, folder).Import();

            DataTable added = Query(target, target.CommonPath.Notes_DB, "select z_pk, zbody from znote where z_pk > 2 order by z_pk");
            Assert.Equal(new[] { 11L, 12L }, added.Rows.Cast<DataRow>().Select(r => (long)r["z_pk"]).ToArray());
            Assert.Equal(new[] { 13L, 14L }, added.Rows.Cast<DataRow>().Select(r => (long)r["zbody"]).ToArray());
            Assert.Equal(new[] { 12L, 14L }, Query(target, target.CommonPath.Notes_DB, "select z_max from z_primarykey order by z_ent").Rows.Cast<DataRow>().Select(r => (long)r[0]).ToArray());
        }

        [Fact]
        public void NotesImportRollsBackOnlyTheNoteThatFailsAndReportsAFailedUpload()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            // A counter behind the table gives the first note, Ideas, a key that is taken.
            Execute(target, target.CommonPath.Notes_DB, "update Z_PRIMARYKEY set Z_MAX = 1 where Z_ENT = 3");
            string folder = phones.Folder("ItemNote");
            new NoteSync(source, TestPhone.Resource, folder).Export();

            // Import still returns true: only Ideas is rolled back, and Shopping is written under
            // a free key after the target's own two notes.
            Assert.True(new NoteSync(target, TestPhone.Resource, folder).Import());
            DataTable notes = Query(target, target.CommonPath.Notes_DB, "select ztitle from znote order by z_pk");
            Assert.Equal(new[] { "Shopping", "Ideas", "Shopping" }, notes.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());

            // The phone goes away while the notes are written back.
            NoteSync again = new NoteSync(target, TestPhone.Resource, folder);
            // The handler waits for the progress text shown before the notes database is written
            // back; moving the phone root at that moment makes the write fail, and Import returns
            // false.
            string uploading = TestPhone.Resource.Language.GetString("WebBackup.Message.UploadNoteDB");
            string root = target.ToLocal("/");
            again.SyncSubProgress += (o, e) =>
            {
                if (e.Text == uploading)
                {
                    // TrimEnd drops any trailing slash from the root path so that Directory.Move
                    // renames the folder itself.
                    Directory.Move(root, root.TrimEnd('/') + "-gone");
                }
            };
            Assert.False(again.Import());
        }

        [Fact]
        public void CallHistorySkipsACallOnlyWhenEveryFieldMatches()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            // The target's copy of this call now differs from the backup in duration alone, and
            // that is enough for Import to add the backup call beside it. The address ends with
            // durations 65 (imported, flags 5) and 66 (edited), and the table grows to four rows.
            Execute(target, target.CommonPath.CallHistory_DB, "update call set duration = 66 where address = '+15550100'");
            string folder = phones.Folder("ItemCallHistory");

            new CallHistorySync(source, TestPhone.Resource, folder).Export();
            new CallHistorySync(target, TestPhone.Resource, folder).Import();

            DataTable calls = Query(target, target.CommonPath.CallHistory_DB, "select duration, flags from call where address = '+15550100' order by duration");
            Assert.Equal(2, calls.Rows.Count);
            Assert.Equal(65L, calls.Rows[0]["duration"]);
            Assert.Equal(5L, calls.Rows[0]["flags"]);
            Assert.Equal(4, Query(target, target.CommonPath.CallHistory_DB, "select * from call").Rows.Count);
        }

        [Fact]
        public void MessageFlagsComeBackAndOlderUnreadOnesTakeTheNewestState()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string smsDb = "/private/var/mobile/Library/SMS/sms.db";
            // This extra source message has flags 0 and the earliest date; after the round trip
            // its flags read 2, so Import does not copy that field as stored.
            Execute(source, smsDb, "insert into message(address, date, text, flags, group_id, association_id) values('+15550200', 1699990000, 'Earlier', 0, 2, 0)");
            Execute(target, smsDb, "delete from message; delete from msg_group; delete from group_member;");
            string folder = phones.Folder("ItemSMS");

            new SMSSync(source, TestPhone.Resource, folder).Export();
            new SMSSync(target, TestPhone.Resource, folder).Import();

            DataTable messages = Query(target, smsDb, "select text, flags from message order by date");
            Assert.Equal(new[] { "Earlier", "Hello Anna", "Hi back", "Lunch today?" }, messages.Rows.Cast<DataRow>().Select(r => (string)r["text"]).ToArray());
            Assert.Equal(new[] { 2L, 3L, 2L, 2L }, messages.Rows.Cast<DataRow>().Select(r => (long)r["flags"]).ToArray());
        }

        [Fact]
        public void MessageImportThatFailsIsReportedAndNotWrittenBack()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string smsDb = "/private/var/mobile/Library/SMS/sms.db";
            // The trigger aborts the insert of one message, and the table is empty afterwards, so
            // no part of the import is left behind and Import returns false.
            Execute(target, smsDb, "delete from message; create trigger refuse before insert on message when new.text = 'Lunch today?' begin select raise(abort, 'refused'); end;");
            string folder = phones.Folder("ItemSMS");
            new SMSSync(source, TestPhone.Resource, folder).Export();

            Assert.False(new SMSSync(target, TestPhone.Resource, folder).Import());
            Assert.Equal(0, Query(target, smsDb, "select * from message").Rows.Count);
        }

        [Fact]
        public void MessageGroupLeftWithOneAddressJoinsThatConversationWithAllItsMessages()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string smsDb = "/private/var/mobile/Library/SMS/sms.db";
            // The two target messages have group_id 0 and share association_id 700; after Import
            // both must be in one group whose only member is their address.
            Execute(target, smsDb, "insert into message(address, date, text, flags, group_id, association_id) values('+15550300', 1700000200, 'One', 3, 0, 700), ('+15550300', 1700000260, 'Two', 3, 0, 700)");
            string folder = phones.Folder("ItemSMS");
            new SMSSync(source, TestPhone.Resource, folder).Export();

            new SMSSync(target, TestPhone.Resource, folder).Import();

            DataTable groups = Query(target, smsDb, "select distinct m.group_id, g.address from message m left join group_member g on g.group_id = m.group_id where m.text in ('One', 'Two')");
            Assert.Equal(1, groups.Rows.Count);
            Assert.Equal("+15550300", groups.Rows[0]["address"]);
        }

        [Fact]
        public void CalendarRepeatRulesAndDatabaseCalls()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string calendarDb = "/private/var/mobile/Library/Calendar/Calendar.sqlitedb";
            Execute(source, calendarDb, "insert into Recurrence(frequency, interval, week_start, count, end_date, by_month_months, event_id) values(2, 3, 0, 0, 0, 0, 2)");
            Execute(target, calendarDb, "delete from Event; delete from Calendar; delete from OccurrenceCache; delete from Recurrence; delete from Alarm;");
            string folder = phones.Folder("ItemCalendar");

            new CalendarSync(source, TestPhone.Resource, folder).Export();
            new CalendarSync(target, TestPhone.Resource, folder).Import();

            DataTable rules = Query(target, calendarDb, "select summary, frequency, interval from Recurrence join Event on Event.ROWID = event_id order by summary");
            Assert.Equal("Holiday", rules.Rows[0]["summary"]);
            Assert.Equal(2L, rules.Rows[0]["interval"]);
            Assert.Equal("Team call", rules.Rows[1]["summary"]);
            Assert.Equal(1L, rules.Rows[1]["interval"]);

            // CalendarDB is opened straight on the restored file at version 400, the default that
            // Make uses, to test its query, add and import calls outside a sync job.
            using (CalendarDB db = new CalendarDB(target.ToLocal(calendarDb), 400))
            {
                // The minimum and maximum dates leave only the name filter, so exactly one
                // calendar with one Dentist event must match.
                CalendarEntity found = db.ExportCalendarList(DateTime.MinValue, DateTime.MaxValue, "Dentist", null).Single();
                Assert.Equal("Dentist", found.EventList.Single().Name);
                Assert.Equal(-900, found.EventList.Single().AlertBefore);

                CalendarEventEntity added = new CalendarEventEntity { Name = "Added", Start = new DateTime(2024, 5, 1, 10, 0, 0), End = new DateTime(2024, 5, 1, 11, 0, 0), CalendarID = found.ID, TimeZone = "UTC" };
                Assert.True(db.AddCalendarEvent(added));
                // Four is the three restored events plus the one just added.
                Assert.Equal(4, db.ExportCalendarEventList(null).Count);

                // A cancel at the second event keeps the first one.
                CalendarEntity work = new CalendarEntity { Title = "Work" };
                work.EventList.Add(new CalendarEventEntity { Name = "Kept", Start = new DateTime(2024, 6, 1, 9, 0, 0), End = new DateTime(2024, 6, 1, 10, 0, 0), TimeZone = "UTC" });
                work.EventList.Add(new CalendarEventEntity { Name = "Cancelled", Start = new DateTime(2024, 6, 2, 9, 0, 0), End = new DateTime(2024, 6, 2, 10, 0, 0), TimeZone = "UTC" });
                // The callback returns false once current reaches 2; only Kept remains, so
                // stopping ends the import without removing the event already written.
                db.ImportCalendarList(new List<CalendarEntity> { work }, (total, current, title) => current < 2);
                Assert.Equal(new object[] { "Kept" }, Query(target, calendarDb, "select summary from Event join Calendar on Calendar.ROWID = calendar_id where title = 'Work'").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());

                // A colour component stored as a signed byte.
                Execute(target, calendarDb, "update Calendar set color_g = -1, color_is_display = 1 where title = 'Home'");
                // The stored -1 is read back as 255: the same eight bits taken as an unsigned
                // byte.
                Assert.Equal(255, db.GetCalendarSimpleEntity(found.ID).Color.G);
            }
        }

        [Fact]
        public void CalendarEventAddedBelowVersion200IsExportedAgain()
        {
            // The sample phone and CalendarDB are both built for version 150, below 200.
            FolderPhone phone = phones.Make("phone", 150);

            using (CalendarDB db = new CalendarDB(phone.ToLocal("/private/var/mobile/Library/Calendar/Calendar.sqlitedb"), 150))
            {
                CalendarEventEntity added = new CalendarEventEntity { Name = "Added", Start = new DateTime(2024, 5, 1, 10, 0, 0), End = new DateTime(2024, 5, 1, 11, 0, 0), CalendarID = 1, TimeZone = "UTC" };
                Assert.True(db.AddCalendarEvent(added));
                Assert.Contains(db.ExportCalendarEventList(null), e => e.Name == "Added");
            }
        }

        [Fact]
        public async Task CustomFolderExportStopsReadingAttributesOnCancel()
        {
            FolderPhone phone = phones.Make("phone");
            CustomSync sync = new CustomSync(phone, TestPhone.Resource, phones.Folder("Custom1"), "/private/var/mobile/Media/Recordings", true);
            string reading = TestPhone.Resource.Language.GetString("WebBackup.Message.GetAttribute");
            // Using |= keeps Cancel set once raised. It is raised only when the text equals the
            // attribute-reading message formatted with this event's step and total.
            sync.SyncSubProgress += (o, e) => e.Cancel |= e.Text == string.Format(reading, e.Step, e.Total);

            // Export runs on another task, so a hang shows up as a timeout instead of blocking the
            // test.
            Task<bool> export = Task.Run(() => sync.Export());

            // If the 20-second delay finishes first, Assert.Same fails; after the cancel, Export
            // must still report true.
            Assert.Same(export, await Task.WhenAny(export, Task.Delay(20000)));
            Assert.True(await export);
        }

        [Fact]
        public void CustomItemsSetAttributesInBatchesOfAThousand()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string many = "/private/var/mobile/Media/Many";
            Directory.CreateDirectory(source.ToLocal(many));
            // 1001 files is one more than a thousand, so at least one file falls outside a first
            // batch of a thousand.
            for (int i = 0; i < 1001; i++)
            {
                File.WriteAllText(source.ToLocal(many + "/f" + i.ToString("0000")), "x");
            }
            string output = string.Empty;
            // Only f1000 gets mode 604, while f0999 reads 644 below, so the two lines show whether
            // each file's own mode came back.
            source.ExecuteCmd("SetAttribute", "0\t" + many + "/f1000\t604\n", ref output);
            string folder = phones.Folder("Custom1");

            new CustomSync(source, TestPhone.Resource, folder, many, true).Export();
            new CustomSync(target, TestPhone.Resource, folder).Import();

            Assert.Equal(1001, Directory.GetFiles(target.ToLocal(many)).Length);
            target.ExecuteCmd("GetAttribute", many + "/f1000\n" + many + "/f0999\n", ref output);
            Assert.Equal(many + "/f1000\tf\t604\t0\n" + many + "/f0999\tf\t644\t0\n", output);
        }
    }
}
