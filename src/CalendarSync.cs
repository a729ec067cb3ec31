/*
 * Backs up and restores the device's calendar through a serialized DataSet file, calendar.dat,
 * kept in tmpFolder. Export downloads the device's calendar SQLite database to a local temp file
 * and reads it with CalendarDB into CalendarEntity objects. It then adds exception events and
 * writes calendar and event tables to calendar.dat. Import reads calendar.dat back into entities,
 * downloads the current device database, merges the entities into it with CalendarDB, then uploads
 * the file and sets its mode. Each run reuses one progress args object, reports through
 * SyncSubProgress, stops uploading or writing once Interrupt is set, keeps any exception in the
 * completion args, and raises SyncCompleted at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Data;

using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;

using PriviZo.Functions.WebBackup;
using PriviZo.SDK.Utility;

namespace PriviZo.Functions.WebBackup
{
    public class CalendarSync : SyncInterface
    {
        private iPhoneInterface iphone;
        protected ResourceInterface ndResource;

        /// <summary>
        /// Backing delegates for the two events. The accessors below change them under a lock on
        /// this instance, while Export and Import read and invoke them without taking it.
        /// </summary>
        private EventHandler<SyncProgressEventArgs> SyncSubProgressEvent;
        private EventHandler<SyncCompletedEventArgs> SyncCompletedEvent;

        /// <summary>
        /// Device paths of the calendar database and its folder. The constructor rewrites the root
        /// segment for newer devices.
        /// </summary>
        private string Calendar_DB = @"/private/var/root/Library/Calendar/Calendar.sqlitedb";
        private string Calendar_Folder = @"/private/var/root/Library/Calendar";
        /// <summary>
        /// Local folder that holds calendar.dat. Export writes the file there and Import reads it
        /// back, so a restore needs the same folder that the backup used.
        /// </summary>
        private string tmpFolder = string.Empty;

        internal CalendarSync(iPhoneInterface iphone, ResourceInterface iResource,string tmpFolder) {
            this.iphone = iphone;
            this.ndResource = iResource;
            this.tmpFolder = tmpFolder;
            // From VersionNumber 113 up, the paths use 'mobile' in place of 'root', e.g.
            // /private/var/root/Library/Calendar becomes /private/var/mobile/Library/Calendar.
            if (iphone.VersionNumber >= 113) {
                Calendar_DB = Calendar_DB.Replace("root", "mobile");
                Calendar_Folder = Calendar_Folder.Replace("root", "mobile");
            }
        }

        #region SyncInterface 成员

        public event EventHandler<SyncProgressEventArgs> SyncSubProgress
        {
            add
            {
                // Adding and removing handlers is serialized on a lock on this instance, so
                // concurrent subscribers don't lose each other's changes to the delegate field.
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncSubProgressEvent += value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncSubProgressEvent -= value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same locking scheme as SyncSubProgress, for the completion event that Export and Import
        /// raise once per run on a connected device.
        /// </summary>
        public event EventHandler<SyncCompletedEventArgs> SyncCompleted
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncCompletedEvent += value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    this.SyncCompletedEvent -= value;
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }

        public bool Export()
        {
            bool retValue = false;

            // With no device or a disconnected one, nothing runs and SyncCompleted is not raised.
            if (this.iphone != null && this.iphone.IsConnected)
            {
                // One args object is reused for every progress event of this run. Handlers see the
                // same instance with Total, Step and Text updated in place, and an Interrupt set
                // on it is read back after each event.
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "calendar");
                SyncCompletedEventArgs ec = new SyncCompletedEventArgs("calendar");
                string tmpFile = null;

                try
                {
                    e.Text = this.ndResource.Language.GetString("WebBackup.Message.DownloadCalendarDB");
                    if (SyncSubProgressEvent != null)
                    {
                        SyncSubProgressEvent.Invoke(this, e);
                    }

                    // 下载数据库文件
                    tmpFile = Path.GetTempFileName();
                    // The download writes the device database into the empty file that
                    // GetTempFileName created. If the download returns false, nothing is exported
                    // and the completion event carries no error.
                    if (iphone.DownFromPhone(Calendar_DB, tmpFile, null, null))
                    {
                        using (CalendarDB dbclass = new CalendarDB(tmpFile, this.iphone.VersionNumber))
                        {
                            // The callback copies total and current into the shared args and
                            // raises progress. It returns false once Interrupt is set and true
                            // otherwise, and ExportCalendarList receives that value at each step.
                            List<CalendarEntity> calendarList = dbclass.ExportCalendarList(delegate(int total, int current, string title) {
                                e.Total = total;
                                e.Step = current;
                                e.Text = string.Format(this.ndResource.Language.GetString("iPhoneSyncGuide.Message.ExportCalendar "), e.Step, e.Total);
                                if (SyncSubProgressEvent != null)
                                {
                                    SyncSubProgressEvent.Invoke(this, e);
                                }

                                if (e.Interrupt)
                                {
                                    return false;
                                }

                                return true; 
                            });

                            // Exception events are added after the read. Passing by ref lets the
                            // method replace the list as well as change it.
                            dbclass.AddExceptionToCalendarEntityList(ref calendarList);

                            // 如果没有中断的话，再进行后续的操作...
                            // A file that can't be written is an error for the completed event.
                            if (e.Interrupt == false && !EntityToTable(calendarList, tmpFolder + @"\calendar.dat"))
                            {
                                throw new IOException(tmpFolder + @"\calendar.dat");
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    // Any failure, including the IOException for an unwritable calendar.dat, is
                    // kept in the completion args instead of propagating to the caller.
                    ec.LastErr = e1;
                }
                finally
                {
                    // The temp copy is deleted however the export ended.
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }

                // Raised after the temp file is removed, whether the run succeeded, failed or was
                // interrupted.
                if (this.SyncCompletedEvent != null)
                {
                    this.SyncCompletedEvent.Invoke(this, ec);
                }
            }

            return retValue;
        }

        public bool Import()
        {
            bool retValue = false;

            if (this.iphone != null && this.iphone.IsConnected)
            {
                SyncProgressEventArgs e = new SyncProgressEventArgs(0, 0, "calendar");
                SyncCompletedEventArgs ec = new SyncCompletedEventArgs("calendar");
                string tmpFile = null;

                try
                {
                    string calendardat = tmpFolder + @"\calendar.dat";

                    // Without calendar.dat, or when it yields no calendars, the device is not
                    // touched and only the completion event is raised.
                    if (File.Exists(calendardat))
                    {
                        // TableToEntity can throw on a malformed color string; the catch below
                        // records that as LastErr.
                        List<CalendarEntity> calendarList = TableToEntity(calendardat);

                        if (calendarList != null && calendarList.Count > 0)
                        {
                            // 下载数据库文件
                            tmpFile = Path.GetTempFileName();
                            if (iphone.DownFromPhone(Calendar_DB, tmpFile, null, null))
                            {
                                // 将数据写入数据库中去。
                                using (CalendarDB dbclass = new CalendarDB(tmpFile, this.iphone.VersionNumber))
                                {
                                    // Progress text for the import also shows the title argument
                                    // passed to the callback, along with step and total. Returning
                                    // false once Interrupt is set lets ImportCalendarList see the
                                    // stop request.
                                    dbclass.ImportCalendarList(calendarList, delegate(int total,int current, string title) {
                                        e.Total = total;
                                        e.Step = current;
                                        e.Text = string.Format(ndResource.Language.GetString("iPhoneSyncGuide.Message.ImportCalendarStyle"), title, e.Step, e.Total);
                                        if (SyncSubProgressEvent != null)
                                        {
                                            SyncSubProgressEvent.Invoke(this, e);
                                        }

                                        if (e.Interrupt)
                                        {
                                            return false;
                                        }

                                        return true;
                                    });
                                }

                                // An interrupted merge skips the upload, so the device database
                                // stays as it was and the merged temp copy is only deleted in
                                // finally.
                                if (e.Interrupt == false)
                                {
                                    // 上传数据
                                    e.Text = this.ndResource.Language.GetString("WebBackup.Message.UploadCalendarDB");
                                    if (SyncSubProgressEvent != null)
                                    {
                                        SyncSubProgressEvent.Invoke(this, e);
                                    }

                                    // 上传数据库文件
                                    if (iphone.CopyToPhone(tmpFile, Calendar_DB, null, null))
                                    {
                                        string errmsg = string.Empty;
                                        // After a successful upload, the database file's mode is
                                        // set to 755 with arguments built by Util.SetAttributes
                                        // for this device version.
                                        this.iphone.SetAttribute(Util.SetAttributes(this.iphone.VersionNumber, this.Calendar_DB, "755"), ref errmsg);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    ec.LastErr = e2;
                }
                finally
                {
                    // The temp copy is deleted however the import ended.
                    if (File.Exists(tmpFile))
                    {
                        File.Delete(tmpFile);
                    }
                }

                if (this.SyncCompletedEvent != null)
                {
                    this.SyncCompletedEvent.Invoke(this, ec);
                    // DoEvents lets the Windows Forms message queue process pending messages, such
                    // as UI updates made by completion handlers, before Import returns.
                    System.Windows.Forms.Application.DoEvents();
                }
            }

            return retValue;
        }

        /// <summary>
        /// Writes the entities to tableFile as a DataSet named CalendarInfo, with a calendar table
        /// and an event table linked by calendarid, and returns Common.Serialize's result. A null
        /// or empty list still writes both tables, with no rows.
        /// </summary>
        private bool EntityToTable(List<CalendarEntity> calendarList,string tableFile)
        {
            // 创建临时数据库表
            DataTable calendar = new DataTable("calendar");
            calendar.Columns.Add("rowid", typeof(Int32)); // 序号
            calendar.Columns.Add("title", typeof(string)); // 名称
            calendar.Columns.Add("readonly", typeof(bool)); // 只读
            calendar.Columns.Add("hidden", typeof(bool)); // 隐藏
            calendar.Columns.Add("colordisplay", typeof(bool)); // 事件颜色优先;1
            calendar.Columns.Add("color", typeof(string)); // 颜色

            DataTable ev = new DataTable("event");
            ev.Columns.Add("rowid", typeof(Int32)); // 序号
            ev.Columns.Add("calendarid", typeof(Int32)); // 日历ID
            ev.Columns.Add("title", typeof(string)); // 名称
            ev.Columns.Add("location", typeof(string)); // 地点
            ev.Columns.Add("description", typeof(string)); // 判断
            ev.Columns.Add("start", typeof(DateTime)); // 开始时间
            ev.Columns.Add("end", typeof(DateTime)); // 截止时间
            ev.Columns.Add("timezone", typeof(string)); // 时区
            ev.Columns.Add("weekstart", typeof(int)); // 周起始日
            ev.Columns.Add("allday", typeof(bool)); // 全天事件
            ev.Columns.Add("repeat", typeof(int)); // 重复时间
            ev.Columns.Add("repeatstart", typeof(DateTime)); // 重复开始日
            ev.Columns.Add("repeatend", typeof(DateTime)); // 重复最后日
            ev.Columns.Add("alert", typeof(bool)); // 打开警报
            ev.Columns.Add("alertbefore", typeof(int)); // 首次提醒
            ev.Columns.Add("realertbefore", typeof(int)); // 再次提醒
            ev.Columns.Add("orgeventid", typeof(Int32)); // 原始事件id
            ev.Columns.Add("exdate", typeof(string)); // 取消日期分割以|

            ev.Columns.Add("isExcept", typeof(bool)); // 是否为取消的事件 是为1 否则为0
            ev.Columns.Add("interval", typeof(string)); // 重复间隔
            ev.Columns.Add("byweek", typeof(string)); // 按星期
            ev.Columns.Add("bymonthweek", typeof(string)); // 按月每周
            ev.Columns.Add("bymonthday", typeof(string)); // 按月每天

            if (calendarList != null && calendarList.Count > 0)
            {
                foreach (CalendarEntity entity in calendarList)
                {
                    DataRow row = calendar.NewRow();
                    row["rowid"] = entity.ID; // 行号
                    row["title"] = entity.Title; // 名称
                    row["readonly"] = entity.ReadOnly; // 只读
                    row["hidden"] = entity.Hidden; // 隐藏
                    row["colordisplay"] = entity.ColorDisplay; // 事件颜色优先;1
                    // Color is stored as an 'R,G,B' string without alpha. For example, an orange
                    // of 255,128,0 becomes "255,128,0", and TableToEntity splits it back on the
                    // commas.
                    row["color"] = string.Format("{0},{1},{2}", entity.Color.R, entity.Color.G, entity.Color.B); // 颜色

                    calendar.Rows.Add(row);

                    // 如果该日历本中存在日历事件
                    if (entity.EventList != null && entity.EventList.Count > 0)
                    {
                        foreach (CalendarEventEntity eve in entity.EventList)
                        {
                            DataRow dr = ev.NewRow();
                            dr["rowid"] = eve.ID; // 序号
                            dr["calendarid"] = eve.CalendarID; // 日历ID
                            dr["title"] = eve.Name; // 名称
                            dr["location"] = eve.Location; // 地点
                            dr["description"] = eve.Description; // 判断
                            dr["start"] = eve.Start; // 开始时间
                            dr["end"] = eve.End; // 截止时间
                            dr["timezone"] = eve.TimeZone; // 时区
                            dr["weekstart"] = eve.WeekStart; // 周起始日
                            dr["allday"] = eve.IsAllDay; // 全天事件
                            dr["repeat"] = (int)eve.Repeat; // 重复时间
                            // repeatstart is always written as DateTime.MinValue, and
                            // TableToEntity does not read it back.
                            dr["repeatstart"] = DateTime.MinValue; // 重复开始日
                            // On import, a MinValue in repeatend marks the event as repeating
                            // forever.
                            dr["repeatend"] = eve.EndRepeatDate; // 重复最后日
                            dr["alert"] = eve.Alert; // 打开警报
                            // Alert offsets are stored as positive counts and TableToEntity
                            // negates them. So -15 is written as 15 and read back as -15, and a
                            // positive 15 would also come back as -15.
                            dr["alertbefore"] = Math.Abs(eve.AlertBefore); // 首次提醒
                            dr["realertbefore"] = Math.Abs(eve.ReAlertBefore); // 再次提醒
                            dr["orgeventid"] = eve.OrigEventID; // 原始事件id
                            // isExcept is true for any ExceptionDate other than the empty string.
                            // TableToEntity does not read it back, only exdate.
                            dr["isExcept"] = eve.ExceptionDate != string.Empty; // 是否为取消的事件 是为1 否则为0
                            dr["exdate"] = eve.ExceptionDate; // 取消日期分割以|

                            ev.Rows.Add(dr);
                        }
                    }
                }
            }

            // 创建数据集，并且将数据表加入其中
            DataSet ds = new DataSet("CalendarInfo");
            ds.Tables.Add(calendar);
            ds.Tables.Add(ev);

            return Common.Serialize<DataSet>(tableFile, ds);
        }

        /// <summary>
        /// Rebuilds CalendarEntity objects from calendar.dat. It returns null when the file is
        /// missing or the DataSet is null or has no tables. Otherwise it returns a list, which is
        /// empty when the calendar table is missing or has no rows.
        /// </summary>
        private List<CalendarEntity> TableToEntity(string calendardat)
        {
            if (File.Exists(calendardat))
            {
                DataSet ds = Common.Deserialize<DataSet>(calendardat);
                if (ds != null && ds.Tables.Count > 0)
                {
                    DataTable calendar = ds.Tables["calendar"];
                    DataTable ev = ds.Tables["event"];

                    List<CalendarEntity> calendarList = new List<CalendarEntity>();

                    if (calendar != null && calendar.Rows.Count > 0)
                    {
                        foreach (DataRow row in calendar.Rows)
                        {
                            CalendarEntity entity = new CalendarEntity();
                            // Each field has a fallback passed to DBConvertTo, such as 1 for ids,
                            // an empty title and false for the flags.
                            entity.ID = Common.DBConvertTo<int>(row["rowid"], 1);
                            entity.Title = Common.DBConvertTo<string>(row["title"], string.Empty);
                            entity.ReadOnly = Common.DBConvertTo<bool>(row["readonly"], false);
                            entity.Hidden = Common.DBConvertTo<bool>(row["hidden"], false);
                            entity.ColorDisplay = Common.DBConvertTo<bool>(row["colordisplay"], false);
                            string[] colors = Common.DBConvertTo<string>(row["color"], string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            // The color is set only when the string splits into exactly three
                            // parts; otherwise the entity keeps its default color. Int32.Parse
                            // throws on a non-numeric part.
                            if (colors != null && colors.Length == 3)
                            {
                                entity.Color = Color.FromArgb(Int32.Parse(colors[0]), Int32.Parse(colors[1]), Int32.Parse(colors[2]));
                            }

                            if (ev != null && ev.Rows.Count > 0)
                            {
                                // Events attach to their calendar by calendarid through a
                                // DataTable filter. Event rows whose calendarid matches no
                                // calendar row are therefore not imported.
                                DataRow[] rows = ev.Select(string.Format("calendarid = {0}", entity.ID));
                                if (rows != null && rows.Length > 0)
                                {
                                    foreach (DataRow row1 in rows)
                                    {
                                        CalendarEventEntity eve = new CalendarEventEntity();
                                        eve.ID = Common.DBConvertTo<int>(row1["rowid"], 1);
                                        eve.CalendarID = Common.DBConvertTo<int>(row1["calendarid"], 1);
                                        eve.Name = Common.DBConvertTo<string>(row1["title"], string.Empty);
                                        eve.Location = Common.DBConvertTo<string>(row1["location"], string.Empty);
                                        eve.Description = Common.DBConvertTo<string>(row1["description"], string.Empty);
                                        eve.Start = Common.DBConvertTo<DateTime>(row1["start"], DateTime.MinValue);
                                        eve.End = Common.DBConvertTo<DateTime>(row1["end"], DateTime.MinValue);
                                        eve.TimeZone = Common.DBConvertTo<string>(row1["timezone"], "_float");
                                        eve.WeekStart = Common.DBConvertTo<int>(row1["weekstart"], 0);
                                        eve.IsAllDay = Common.DBConvertTo<bool>(row1["allday"], false);
                                        eve.Repeat = (RepeatTypes)Common.DBConvertTo<int>(row1["repeat"], 0);
                                        // RepeatForever is true when repeatend is MinValue, as for
                                        // an event written with no end date. It is cleared below
                                        // for non-repeating events.
                                        eve.RepeatForever = Common.DBConvertTo<DateTime>(row1["repeatend"], DateTime.MinValue) == DateTime.MinValue;
                                        eve.EndRepeatDate = Common.DBConvertTo<DateTime>(row1["repeatend"], DateTime.MinValue);
                                        eve.ExceptionDate = Common.DBConvertTo<string>(row1["exdate"], string.Empty);

                                        if (eve.Repeat == RepeatTypes.None)
                                        {
                                            eve.RepeatForever = false;
                                        }

                                        eve.Alert = Common.DBConvertTo<bool>(row1["alert"], false);
                                        // Stored alert offsets are made negative again, mirroring
                                        // the Math.Abs in EntityToTable.
                                        eve.AlertBefore = -Math.Abs(Common.DBConvertTo<int>(row1["alertbefore"], 0));
                                        eve.ReAlertBefore = -Math.Abs(Common.DBConvertTo<int>(row1["realertbefore"], 0));
                                        eve.OrigEventID = Common.DBConvertTo<int>(row1["orgeventid"], 0);

                                        entity.EventList.Add(eve);
                                    }
                                }
                            }
                            
                            calendarList.Add(entity);
                        }
                    }

                    return calendarList;
                }
            }

            return null;
        }

        
        #endregion
    }
}
