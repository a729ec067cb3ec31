using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using PriviZo.Mobile.iPhone;
using Xunit;

namespace PriviZo.Functions.WebBackup.Tests
{
    public class SyncJobTests : IDisposable
    {
        private readonly TestPhone phones = new TestPhone();

        public void Dispose()
        {
            phones.Dispose();
        }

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

        [Fact]
        public void NotesBackUpAndRestore()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemNote");

            Assert.True(new NoteSync(source, TestPhone.Resource, folder).Export());
            Assert.True(File.Exists(Path.Combine(folder, "note.dat")));
            Assert.True(new NoteSync(target, TestPhone.Resource, folder).Import());

            DataTable notes = Query(target, target.CommonPath.Notes_DB, "select ztitle, zcontent from znote join znotebody on znote.z_pk = zowner order by znote.z_pk");
            Assert.Equal(4, notes.Rows.Count);
            Assert.Equal("Ideas", notes.Rows[2]["ztitle"]);
            Assert.Equal("Milk, bread and eggs", notes.Rows[3]["zcontent"]);
        }

        [Fact]
        public void MessagesBackUpAndRestore()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("ItemSMS");
            string smsDb = "/private/var/mobile/Library/SMS/sms.db";
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + target.ToLocal(smsDb) + ";Version=3"))
            {
                conn.Open();
                new SQLiteCommand("delete from message; delete from msg_group; delete from group_member;", conn).ExecuteNonQuery();
            }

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
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + target.ToLocal(target.CommonPath.CallHistory_DB) + ";Version=3"))
            {
                conn.Open();
                new SQLiteCommand("delete from call where address = '+15550300'", conn).ExecuteNonQuery();
            }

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
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + target.ToLocal(calendarDb) + ";Version=3"))
            {
                conn.Open();
                new SQLiteCommand("delete from Event; delete from Calendar; delete from OccurrenceCache; delete from Recurrence; delete from Alarm;", conn).ExecuteNonQuery();
            }

            // Both report false whatever happens; the result shows in the files.
            new CalendarSync(source, TestPhone.Resource, folder).Export();
            Assert.True(File.Exists(Path.Combine(folder, "calendar.dat")));
            new CalendarSync(target, TestPhone.Resource, folder).Import();

            Assert.Equal("Home", Query(target, calendarDb, "select title from Calendar").Rows[0][0]);
            DataTable events = Query(target, calendarDb, "select summary from Event order by start_date");
            Assert.Equal(3, events.Rows.Count);
            Assert.Equal("Dentist", events.Rows[0][0]);
        }

        [Fact]
        public void CustomFolderBackUpAndRestoreKeepsOwnerAndMode()
        {
            FolderPhone source = phones.Make("source");
            FolderPhone target = phones.Make("target");
            string folder = phones.Folder("Custom1");
            string recordings = "/private/var/mobile/Media/Recordings";
            Directory.Delete(target.ToLocal(recordings), true);

            Assert.True(new CustomSync(source, TestPhone.Resource, folder, recordings, true).Export());
            Assert.True(File.Exists(Path.Combine(folder, "PageFile.xml")));
            Assert.True(new CustomSync(target, TestPhone.Resource, folder).Import());

            Assert.Equal("Second memo\n", File.ReadAllText(target.ToLocal(recordings + "/2024/memo2.txt")));
            string output = string.Empty;
            target.ExecuteCmd("GetAttribute", recordings + "/memo.txt\n", ref output);
            Assert.EndsWith("\t600\t0\n", output);
        }
    }
}
