/*
 * Reads and writes a SQLite calendar store: calendars, events, recurrence rules, alarms, exception
 * dates and the per-day OccurrenceCache rows. Exports turn event rows into CalendarEventEntity
 * objects, then fill repeat and alert data through SelectRepeat and SelectAlert. Imports and
 * AddCalendarEvent write an Event row, read its new id back from sqlite_sequence, and then write
 * the Recurrence, OccurrenceCache, Alarm and exception rows keyed on that id. Every method shares
 * the one connection opened by the constructor. The iPhoneVersion field chooses which column
 * layout and which time reference each statement uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

using System.Linq;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Owns a single open SQLiteConnection from construction until Dispose, so callers should wrap
    /// it in a using block. Most methods build their SQL with string.Format and swallow exceptions,
    /// so a failed read usually gives an empty or partly filled result instead of an exception.
    /// </summary>
    public sealed class CalendarDB : IDisposable
    {
        #region const




        #endregion

        #region field

        /// <summary>
        /// Opened in the constructor and shared by every query and insert, including those that run
        /// inside a transaction begun on it.
        /// </summary>
        private SQLiteConnection calendarConn = null;

        /// <summary>
        /// Compared against the thresholds 200, 310 and 400 to choose the Calendar and Event column
        /// lists and whether stored times use the DateTimeFrom2001 reference.
        /// </summary>
        private int iPhoneVersion = 0;


        #endregion

        #region constructor

        /// <summary>
        /// The connection opens at once, so a bad path or an unreadable file makes the constructor
        /// throw, and no method can run on a closed connection.
        /// </summary>
        public CalendarDB(string dbFile, int iPhoneVersion)
        {
            this.iPhoneVersion = iPhoneVersion;
            calendarConn = new SQLiteConnection("Data Source=" + dbFile + ";Version=3");
            calendarConn.Open();
        }

        #endregion

        #region interface

        /// <summary>
        /// Closes the connection but leaves the field set. Any call after Dispose runs against the
        /// closed connection.
        /// </summary>
        public void Dispose()
        {
            if (calendarConn != null)
            {
                calendarConn.Close();
            }
        }

        /// <summary>
        /// Returns the first calendar with the given ROWID, or null when no row matches or the read
        /// fails, because SelectCalendarSimpleList returns an empty list in both cases.
        /// </summary>
        public CalendarEntity GetCalendarSimpleEntity(int id)
        {
            List<CalendarEntity> lstEntity = SelectCalendarSimpleList(string.Format("Select * From [Calendar] Where ROWID = {0}", id));

            if (lstEntity != null && lstEntity.Count > 0)
            {
                return lstEntity[0];
            }

            return null;
        }

        /// <summary>
        /// Maps each Calendar row to a CalendarEntity. Any exception is swallowed, so the rows
        /// mapped before the failure are still returned and the result is never null.
        /// </summary>
        private List<CalendarEntity> SelectCalendarSimpleList(string sql)
        {
            List<CalendarEntity> lstEntity = new List<CalendarEntity>();

            try
            {
                DataTable dt = Util.ExecuteQuery(calendarConn, sql);

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        CalendarEntity cEntity = new CalendarEntity();
                        // A NULL ROWID falls back to 1 and a NULL read_only to 0, which gives
                        // false.
                        cEntity.ID = Util.GetValue<int>(dr["ROWID"], 1);
                        cEntity.Title = dr["title"] as string;
                        cEntity.ReadOnly = Util.GetValue<int>(dr["read_only"], 0) == 1;

                        // A row with no more than three columns only carries id, title and
                        // read-only, so store, hidden and colour are left at their defaults.
                        if (dt.Columns.Count > 3)
                        {
                            cEntity.StoreID = Util.GetValue<int>(dr["store_id"], 1);
                            cEntity.Hidden = Util.GetValue<int>(dr["hidden"], 0) == 1;
                            // A NULL color_is_display counts as 1, so the colour is read unless
                            // the column explicitly holds something other than 1.
                            cEntity.ColorDisplay = Util.GetValue<int>(dr["color_is_display"], 1) == 1;

                            if (cEntity.ColorDisplay)
                            {
                                int r = Util.GetValue<int>(dr["color_r"], 0), 
                                    g = Util.GetValue<int>(dr["color_g"], 0), 
                                    b = Util.GetValue<int>(dr["color_b"], 0);

                                // A negative colour component is a byte stored signed, so it is
                                // shifted by 256: -1 becomes 255 and -128 becomes 128. This keeps
                                // each value within 0..255 for Color.FromArgb, which throws
                                // outside it.
                                if (r < 0)
                                {
                                    r += 256;
                                }

                                if (g < 0)
                                {
                                    g += 256;
                                }

                                if (b < 0)
                                {
                                    b += 256;
                                }

                                cEntity.Color = System.Drawing.Color.FromArgb(r, g, b);
                            }
                        }

                        lstEntity.Add(cEntity);
                    }
                }

            }
            catch
            {
            }

            return lstEntity;
        }

        /// <summary>
        /// Fills the repeat fields of an event from its first Recurrence row. If the query reports
        /// an error message, the entity is left untouched, and any exception is swallowed.
        /// </summary>
        private void SelectRepeat(CalendarEventEntity eEntity)
        {
            try
            {
                string Message = "";
                string sql = string.Format("Select * from [Recurrence] Where event_id = {0}", eEntity.ID);

                DataTable dt = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sql, calendarConn, ref Message);

                if (string.IsNullOrEmpty(Message))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];

                        // frequency 1 to 4 map to day, week, month and year. Any other value
                        // leaves Repeat as it was on the entity.
                        switch (PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["frequency"]))
                        {
                            case 1:
                                eEntity.Repeat = RepeatTypes.EveryDay;
                                break;
                            case 2:
                                // Only an interval of exactly 1 gives EveryWeek. Any other weekly
                                // interval, for example 3, is read as Every2Weeks.
                                eEntity.Repeat = (PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["interval"]) == 1) ? RepeatTypes.EveryWeek : RepeatTypes.Every2Weeks;
                                break;
                            case 3:
                                eEntity.Repeat = RepeatTypes.EveryMonth;
                                break;
                            case 4:
                                eEntity.Repeat = RepeatTypes.EveryYear;
                                break;
                        }

                        // An end_date of 0 is the marker for a rule with no end. It is also what
                        // InsertRepeat writes when RepeatForever is set.
                        long endDate = PriviZo.SDK.Utility.Common.DBConvertToInt64(dr["end_date"]);

                        if (endDate == 0)
                        {
                            eEntity.RepeatForever = true;
                        }
                        else
                        {
                            eEntity.RepeatForever = false;

                            // Below version 400 the stored end date is converted against the
                            // DateTimeFrom2001 reference, matching how InsertRepeat writes it for
                            // those versions.
                            if (iPhoneVersion < 400)
                            {
                                eEntity.EndRepeatDate = PriviZo.SDK.Utility.Common.GetPcTime(endDate, DateTime.Parse(DateTimeFrom2001));
                            }
                            else
                            {
                                eEntity.EndRepeatDate = PriviZo.SDK.Utility.Common.GetPcTime(endDate);
                            }

                            // These four fields are read only for rules with a nonzero end_date,
                            // so a forever rule keeps whatever values the entity already had.
                            eEntity.WeekStart = PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["week_start"]);
                            eEntity.RepeatCount = PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["count"]);
                            eEntity.Specifier = dr["specifier"] as string;
                            eEntity.By_month_months = PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["by_month_months"]);
                        }
                    }
                    else
                    {
                        // No Recurrence row means a one-off event.
                        eEntity.Repeat = RepeatTypes.None;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads up to two Alarm rows for the event. Row 0 gives AlertBefore and row 1 gives
        /// ReAlertBefore, and any further rows are ignored.
        /// </summary>
        public void SelectAlert(CalendarEventEntity eEntity)
        {
            try
            {
                string sql = string.Format("Select * from [Alarm] Where entity_id = {0}", eEntity.ID);

                DataTable dt = Util.ExecuteQuery(calendarConn, sql);

                if (dt != null && dt.Rows.Count > 0)
                {
                    eEntity.Alert = true;
                    eEntity.AlertBefore = Util.GetValue<int>(dt.Rows[0]["trigger_interval"], 0);

                    // With a single alarm, ReAlertBefore is not assigned here, so it keeps the
                    // entity's existing value. InsertAlert treats -1 as no second alarm.
                    if (dt.Rows.Count > 1)
                    {
                        eEntity.ReAlertBefore = Util.GetValue<int>(dt.Rows[1]["trigger_interval"], 0);
                    }
                }
                else
                {
                    // When there are no alarms, the alert intervals are left as they were.
                    eEntity.Alert = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts one event with its recurrence, occurrence cache and alarms, and sets eEntity.ID
        /// to the new row id. A null entity returns false.
        /// </summary>
        public bool AddCalendarEvent(CalendarEventEntity eEntity)
        {
            bool result = false;

            if (eEntity != null)
            {
                string Message = "";
                string sql;

                // Below version 200 only the ten base columns exist. All-day events store "_float"
                // as start_tz and use the DateTimeFrom2001 reference, while timed events store
                // "Asia/Shanghai" and use a reference of 2001-01-01 08:00.
                if (iPhoneVersion < 200)
                {
                    sql = string.Format("Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date) Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9})", PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Name), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Location), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate);
                }
                else if (iPhoneVersion < 400)
                {
                    // From version 200 to 399 the same ten values are written, plus four extra
                    // columns that are set to 0.
                    sql = string.Format("Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date,organizer_id,organizer_is_self,status,external_status) Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9},0,0,0,0)", PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Name), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Location), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate);
                }
                else
                {
                    // From version 400 on, the wider Event layout is filled with fixed defaults.
                    // last_modified is set to the current time and unique_identifier to a fresh
                    // Guid, so each insert gets a different identifier.
                    sql = string.Format(@"Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date,organizer_id,organizer_is_self,status,self_attendee_id,sequence_num,birthday_id,hidden,
                                        organizer_external_id,availability,privacy_level,url,last_modified,modified_properties,external_tracking_status,external_id,external_mod_tag,unique_identifier,external_schedule_id,external_rep,response_comment) 
                                        Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9},0,0,0,0,0,-1,0,null,0,0,null,{10},0,0,null,null,'{11}',null,null,null)", PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Name), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Location), PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate, PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now), Guid.NewGuid());
                }

                // Message is passed by ref and reused by the sqlite_sequence query below, so an
                // error from either call makes the method return false.
                PriviZo.SDK.Utility.SQLiteClass.ExecuteNoneQuery(sql, calendarConn, null, null, ref Message);

                if (string.IsNullOrEmpty(Message))
                {
                    // sqlite_sequence holds the highest AUTOINCREMENT id issued for Event. Right
                    // after a successful insert, that id belongs to the row just written.
                    sql = "select seq from [sqlite_sequence] where name = 'Event'";
                    DataTable dt = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sql, calendarConn, ref Message);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        eEntity.ID = Convert.ToInt32(dt.Rows[0]["seq"]);

                        // Events with an OrigEventID of 0 first have any OccurrenceCache rows
                        // under the new id cleared, before new cache rows are written.
                        if (eEntity.OrigEventID == 0)
                        {
                            DeleteRepeat(eEntity.ID);
                        }

                        // Writes the Recurrence row when Repeat is not None, and always writes the
                        // OccurrenceCache rows. Errors in these steps do not change the return
                        // value.
                        InsertRepeat(eEntity);

                        // Clears any existing alarms for the id before InsertAlert, so the stored
                        // alarms match AlertBefore and ReAlertBefore.
                        DeleteAlert(eEntity.ID);
                        InsertAlert(eEntity);
                    }
                }

                // True only when both the Event insert and the id lookup reported no error
                // message.
                result = string.IsNullOrEmpty(Message);
            }

            return result;
        }

        /// <summary>
        /// Writes one Recurrence row for a repeating event, then the OccurrenceCache rows for every
        /// event, including one-off events.
        /// </summary>
        private void InsertRepeat(CalendarEventEntity eEntity)
        {
            if (eEntity.Repeat != RepeatTypes.None)
            {
                string Message = "";
                string sql = "Insert Into [Recurrence](frequency,interval,week_start,count,cached_end_date,cached_end_date_tz,end_date,specifier,by_month_months,event_id) Values({0},{1},{2},{3},0,null,{4},{5},{6},{7})";

                // Repeat is stored as a two-digit code. The tens digit becomes frequency and the
                // units digit becomes interval, so a value of 21 would give frequency 2 and
                // interval 1.
                int frequency = (int)eEntity.Repeat / 10;
                int interval = (int)eEntity.Repeat % 10;
                // 0 is kept for RepeatForever events, which is the no-end marker that SelectRepeat
                // reads back.
                long endDate = 0;

                if (!eEntity.RepeatForever)
                {
                    if (iPhoneVersion < 400)
                    {
                        endDate = PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.EndRepeatDate, DateTime.Parse(DateTimeFrom2001));
                    }
                    else
                    {
                        endDate = PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.EndRepeatDate);
                    }
                }

                // A null Specifier is written as SQL null. Any other Specifier is escaped through
                // ReplaceSQL and quoted.
                sql = string.Format(sql, frequency, interval, eEntity.WeekStart, eEntity.RepeatCount, endDate, eEntity.Specifier == null ? "null" : "'" + PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(eEntity.Specifier) + "'", eEntity.By_month_months, eEntity.ID);

                PriviZo.SDK.Utility.SQLiteClass.ExecuteNoneQuery(sql, calendarConn, null, null, ref Message);
            }

            // Runs outside the Repeat check, so one-off events also get their single cache row.
            InsertOccurrenceCache(eEntity);
        }

        /// <summary>
        /// Writes one OccurrenceCache row per occurrence from Start up to and including the end
        /// date, using the step for the Repeat type. Any other Repeat value writes nothing, and
        /// exceptions are swallowed.
        /// </summary>
        private void InsertOccurrenceCache(CalendarEventEntity eEntity)
        {
            DateTime endRepeatDate;

            if (eEntity.RepeatForever)
            {
                // A rule with no end is cached only for two years. For example, a weekly event
                // starting on a Monday gets offsets 0 to 728 days, which is 105 rows.
                endRepeatDate = eEntity.Start.AddYears(2);
            }
            else
            {
                endRepeatDate = eEntity.EndRepeatDate;
            }

            string sql;
            // Placeholders {0} to {3} are the day, event id, occurrence date and occurrence start
            // date. Below version 200 the table has only these four columns.
            if (iPhoneVersion < 200)
            {
                sql = "Insert Into [OccurrenceCache] values({0},{1},{2},{3});";
            }
            else
            {
                // From version 200 on, the calendar id and its store_id are inserted between the
                // event id and the dates. IFNULL gives store_id 1 when no Calendar row has that
                // id.
                sql = "Insert Into [OccurrenceCache] values({0},{1}, " + eEntity.CalendarID + ", (IFNULL((Select store_id From [Calendar] Where ROWID = " + eEntity.CalendarID + "),1)),{2},{3});";
            }

            try
            {
                switch (eEntity.Repeat)
                {
                    // A one-off event gets one row, with the day taken from midnight of Start and
                    // the occurrence date from Start itself.
                    case RepeatTypes.None:
                        ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start), null);
                        break;
                    case RepeatTypes.EveryDay:
                        for (DateTime d = eEntity.Start; d <= endRepeatDate; d = d.AddDays(1))
                        {
                            ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(d.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(d), null);
                        }
                        break;
                    case RepeatTypes.EveryWeek:
                        for (DateTime d = eEntity.Start; d <= endRepeatDate; d = d.AddDays(7))
                        {
                            ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(d.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(d), null);
                        }
                        break;
                    case RepeatTypes.Every2Weeks:
                        for (DateTime d = eEntity.Start; d <= endRepeatDate; d = d.AddDays(14))
                        {
                            ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(d.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(d), null);
                        }
                        break;
                    case RepeatTypes.EveryMonth:
                        // AddMonths clamps to the month end, and later steps keep the clamped day.
                        // For example, Jan 31 steps to Feb 29 in 2012, and then to Mar 29.
                        for (DateTime d = eEntity.Start; d <= endRepeatDate; d = d.AddMonths(1))
                        {

                            ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(d.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(d), null);
                        }
                        break;
                    case RepeatTypes.EveryYear:
                        for (DateTime d = eEntity.Start; d <= endRepeatDate; d = d.AddYears(1))
                        {
                            ExecuteNoneQueryByDate(eEntity, sql, PriviZo.SDK.Utility.Common.GetPhoneTime(d.Date), PriviZo.SDK.Utility.Common.GetPhoneTime(d), null);
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fills one cache statement from sql and runs it. A timed event gives one row, and an
        /// all-day event gives one row per calendar day it covers. Errors only land in the local
        /// Message.
        /// </summary>
        private void ExecuteNoneQueryByDate(CalendarEventEntity eEntity, string sql, long dayField, long occurrence_dateField, SQLiteTransaction tran)
        {
            string Message = string.Empty;

            if (eEntity.IsAllDay)
            {
                // Counts whole days between the start and end dates. Start Mar 5 and End Mar 7
                // gives 2, so the loop writes 3 rows.
                long days = Convert.ToInt64(new TimeSpan((eEntity.End.Date).Ticks - (eEntity.Start.Date).Ticks).TotalDays);

                for (long j = 0; j <= days; j++)
                {
                    // Each later row moves the day forward by 86400, one day's worth of seconds.
                    // In the Mar 5 to Mar 7 example the offsets are 0, 86400 and 172800.
                    long currentPhoneDay = dayField + (86400 * j);

                    // For all-day rows the occurrence date is the day itself. Only the first row
                    // has a null occurrence start date, which is the row the export queries
                    // select, and later rows point back to the original occurrence date.
                    string tempSql = string.Format(sql, currentPhoneDay, eEntity.ID, currentPhoneDay, j == 0 ? "null" : occurrence_dateField.ToString());

                    PriviZo.SDK.Utility.SQLiteClass.ExecuteNoneQuery(tempSql, calendarConn, null, tran, ref Message);
                }
            }
            else
            {
                // Timed events always get a null occurrence start date, so each occurrence row
                // matches the export filter.
                PriviZo.SDK.Utility.SQLiteClass.ExecuteNoneQuery(string.Format(sql, dayField, eEntity.ID, occurrence_dateField, "null"), calendarConn, null, tran, ref Message);
            }
        }

        /// <summary>
        /// Writes the first alarm when Alert is set, and a second alarm unless ReAlertBefore is -1.
        /// The last value is the entity_type, always 2 here.
        /// </summary>
        private void InsertAlert(CalendarEventEntity eEntity)
        {
            if (eEntity.Alert)
            {
                string sql = "Insert Into [Alarm](trigger_date,trigger_interval,type,entity_id,entity_type) Values(-2147483648,{0},0,{1},{2})";
                Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eEntity.AlertBefore, eEntity.ID, 2));

                if (eEntity.ReAlertBefore != -1)
                {
                    Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eEntity.ReAlertBefore, eEntity.ID, 2));
                }
            }
        }

        /// <summary>
        /// Despite its name, this clears only the OccurrenceCache rows of the event. The Recurrence
        /// rows are kept, and it always returns true.
        /// </summary>
        private bool DeleteRepeat(int eventID)
        {
            string sql = "Delete From [OccurrenceCache] Where event_id = {0}";

            Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eventID));

            return true;
        }

        /// <summary>
        /// Removes every Alarm row for the event and always returns true, whether or not the delete
        /// succeeded.
        /// </summary>
        private bool DeleteAlert(int eventID)
        {
            string sql = "Delete From [Alarm] Where entity_id = {0}";

            Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eventID));

            return true;
        }

        /// <summary>
        /// Sets ExceptionDate on each event in the given calendars, using the dates in
        /// EventExceptionDate and, from version 400 on, the original start dates of detached Event
        /// rows. The entities are changed in place, and the list reference itself is not replaced.
        /// </summary>
        public void AddExceptionToCalendarEntityList(ref List<CalendarEntity> calendarEntityList)
        {
            Dictionary<int, List<string>> calendarEventRepeats = new Dictionary<int, List<string>>();
            string Message = "";

            string sql = "Select * from [EventExceptionDate];";

            DataTable dtEventExceptionDate = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sql, calendarConn, ref Message);

            // Event rows that carry an orig_event_id and orig_start_date mark single occurrences
            // of a repeating event, so those original dates count as exceptions too.
            string sqlbak = "Select orig_event_id,orig_start_date from [Event] where orig_event_id is not null AND orig_start_date is not null AND orig_event_id <> '' AND orig_start_date <> '';";
            DataTable dtOrigTable = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sqlbak, calendarConn, ref Message);


            // Both queries write into the same Message, so an error in either one means no
            // ExceptionDate is set at all.
            if (string.IsNullOrEmpty(Message))
            {
                bool iPhoneData = false;

                if (dtEventExceptionDate != null && dtEventExceptionDate.Rows.Count > 0)
                {
                    iPhoneData = true;
                }

                // Below version 400 the Event-based dates are neither counted nor read.
                if (iPhoneVersion >= 400)
                {
                    if (dtOrigTable != null && dtOrigTable.Rows.Count > 0)
                    {
                        iPhoneData = true;
                    }
                }

                // Groups the raw stored numbers by event id. Duplicates are kept, so a date listed
                // in both sources appears twice in the output.
                if (iPhoneData)
                {
                    foreach (DataRow dr in dtEventExceptionDate.Rows)
                    {
                        int event_id = PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["event_id"]);
                        string date = PriviZo.SDK.Utility.Common.DBConvertToString(dr["date"], string.Empty);

                        if (!calendarEventRepeats.ContainsKey(event_id))
                        {
                            List<string> lstDates = new List<string>();
                            lstDates.Add(date);

                            calendarEventRepeats.Add(event_id, lstDates);
                        }
                        else
                        {
                            calendarEventRepeats[event_id].Add(date);
                        }
                    }

                    if (iPhoneVersion >= 400)
                    {
                        foreach (DataRow dr in dtOrigTable.Rows)
                        {
                            int orig_event_id = PriviZo.SDK.Utility.Common.DBConvertToInt32(dr["orig_event_id"]);
                            string date = PriviZo.SDK.Utility.Common.DBConvertToString(dr["orig_start_date"], string.Empty);

                            if (!calendarEventRepeats.ContainsKey(orig_event_id))
                            {
                                List<string> lstDates = new List<string>();
                                lstDates.Add(date);

                                calendarEventRepeats.Add(orig_event_id, lstDates);
                            }
                            else
                            {
                                calendarEventRepeats[orig_event_id].Add(date);
                            }
                        }
                    }

                    // Only events whose ID has a key in the map are changed. Other events keep the
                    // ExceptionDate they already had.
                    foreach (CalendarEntity cEntity in calendarEntityList)
                    {
                        foreach (CalendarEventEntity eEntity in cEntity.EventList)
                        {

                            if (calendarEventRepeats.ContainsKey(eEntity.ID))
                            {
                                List<string> lstDate = new List<string>();

                                // All-day dates are converted with the DateTimeFrom2001 reference
                                // and timed dates with the default one, matching how each kind was
                                // written. Only the date part is kept.
                                if (eEntity.IsAllDay)
                                {
                                    foreach (string str in calendarEventRepeats[eEntity.ID])
                                    {
                                        string date = PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(str), DateTime.Parse(DateTimeFrom2001)).Date.ToString("yyyy-MM-dd");
                                        lstDate.Add(date);
                                    }
                                }
                                else
                                {
                                    foreach (string str in calendarEventRepeats[eEntity.ID])
                                    {
                                        string date = PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(str)).Date.ToString("yyyy-MM-dd");
                                        lstDate.Add(date);
                                    }
                                }

                                // The result is a comma-separated list of yyyy-MM-dd dates, for
                                // example "2012-03-05,2012-03-12". ImportEventExceptionDate
                                // splits this format back apart.
                                string tempDate = string.Empty;
                                foreach (string str in lstDate)
                                {
                                    tempDate += str;
                                    tempDate += ",";
                                }
                                tempDate = tempDate.TrimEnd(',');

                                eEntity.ExceptionDate = tempDate;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes calendars and their events into the store, creating a calendar by title when none
        /// exists and skipping events that CheckEventExists finds already stored. Each calendar's
        /// events go into their own transaction.
        /// </summary>
        public void ImportCalendarList(List<CalendarEntity> calendarList, CalendarSyncCallback callback)
        {
            if (calendarList != null && calendarList.Count > 0)
            {
                int index = 0;
                // The existing events are read once, before any insert, so the duplicate check
                // compares only against what was stored before this import.
                List<CalendarEventEntity> lstEventEntity = ExportCalendarEventList(null);

                foreach (CalendarEntity cEntity in calendarList)
                {
                    try
                    {
                        // The callback position restarts at 1 for each calendar.
                        index = 0;
                        // Calendars are matched by title only. The first match is reused, and its
                        // store, colour and flags are not updated.
                        string sql = string.Format("Select ROWID From [Calendar] Where title = '{0}';", Util.ReplaceSQL(cEntity.Title));
                        int id = -1;
                        DataTable dt = Util.ExecuteQuery(calendarConn, sql);

                        if (dt != null && dt.Rows.Count > 0)
                        {
                            id = Util.GetValue<int>(dt.Rows[0][0], -1);
                        }

                        // -1 means no calendar has this title. The insert below differs by
                        // version, and from version 310 on read_only and hidden are replaced by a
                        // flags value of 0.
                        if (id == -1)
                        {
                            if (iPhoneVersion < 200)
                            {
                                sql = string.Format("Insert Into [Calendar](title,read_only) Values('{0}',{1})", Util.ReplaceSQL(cEntity.Title), cEntity.ReadOnly ? 1 : 0);
                            }
                            else if (iPhoneVersion < 310)
                            {
                                sql = string.Format("Insert Into [Calendar](store_id,title,read_only,hidden,color_r,color_g,color_b,color_is_display) Values({0},'{1}',{2},{3},{4},{5},{6},{7})", cEntity.StoreID, Util.ReplaceSQL(cEntity.Title), cEntity.ReadOnly ? 1 : 0, cEntity.Hidden ? 1 : 0, cEntity.Color.R, cEntity.Color.G, cEntity.Color.B, cEntity.ColorDisplay ? 1 : 0);
                            }
                            else if (iPhoneVersion < 400)
                            {
                                sql = string.Format(@"Insert Into [Calendar](store_id,title,flags,color_r,color_g,color_b,color_is_display,type,supported_entity_types,external_id,external_mod_tag,external_id_tag,external_rep) 
                                                    Values({0},'{1}',{2},{3},{4},{5},{6},null,0,null,null,null,null)", cEntity.StoreID, Util.ReplaceSQL(cEntity.Title), 0, cEntity.Color.R, cEntity.Color.G, cEntity.Color.B, cEntity.ColorDisplay ? 1 : 0);
                            }
                            else
                            {
                                sql = string.Format(@"Insert Into [Calendar](store_id,title,flags,color_r,color_g,color_b,color_is_display,type,supported_entity_types,external_id,external_mod_tag,external_id_tag,external_rep,display_order) 
                                                    Values({0},'{1}',{2},{3},{4},{5},{6},null,0,null,null,null,null,-1)", cEntity.StoreID, Util.ReplaceSQL(cEntity.Title), 0, cEntity.Color.R, cEntity.Color.G, cEntity.Color.B, cEntity.ColorDisplay ? 1 : 0);
                            }

                            Util.ExecuteNoneQuery(calendarConn, sql);

                            // Reads the AUTOINCREMENT counter to learn the id of the calendar just
                            // inserted. A NULL value falls back to 1.
                            sql = "Select seq from [sqlite_sequence] where name = 'Calendar'";
                            DataTable dt2 = Util.ExecuteQuery(calendarConn, sql);

                            if (dt2 != null && dt2.Rows.Count > 0)
                            {
                                id = Util.GetValue<int>(dt2.Rows[0][0], 1);
                                cEntity.ID = id;
                            }
                            else
                            {
                                // Without a sequence row the new calendar's id is unknown, so its
                                // events are skipped.
                                continue;
                            }
                        }

                        // The calendar insert above runs outside this transaction, so a later
                        // rollback keeps the calendar row.
                        if (cEntity.EventList != null && cEntity.EventList.Count > 0)
                        {
                            SQLiteTransaction tran = calendarConn.BeginTransaction();
                            try
                            {
                                foreach (CalendarEventEntity eEntity in cEntity.EventList)
                                {
                                    if (callback != null)
                                    {
                                        // The callback receives the total count, a 1-based
                                        // position and the calendar title. Returning false ends
                                        // the whole import; the events written so far are kept.
                                        if (!callback(cEntity.EventList.Count, ++index, cEntity.Title))
                                        {
                                            tran.Commit();
                                            return;
                                        }
                                    }

                                    // Each event is tied to the calendar found or created above,
                                    // whatever CalendarID it came with.
                                    eEntity.CalendarID = id;

                                    // Match here means all fourteen compared fields are equal. Ids
                                    // are not compared.
                                    if (!CheckEventExists(lstEventEntity, eEntity))
                                    {
                                        if (iPhoneVersion < 200)
                                        {
                                            sql = string.Format("Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date) Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9})", Util.ReplaceSQL(eEntity.Name), Util.ReplaceSQL(eEntity.Location), Util.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate);
                                        }
                                        else if (iPhoneVersion < 400)
                                        {
                                            sql = string.Format("Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date,organizer_id,organizer_is_self,status,external_status) Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9},0,0,0,0)", Util.ReplaceSQL(eEntity.Name), Util.ReplaceSQL(eEntity.Location), Util.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate);
                                        }
                                        else
                                        {
                                            sql = string.Format(@"Insert Into [Event](summary,location,description,start_date,start_tz,end_date,all_day,calendar_id,orig_event_id,orig_start_date,organizer_id,organizer_is_self,status,self_attendee_id,sequence_num,birthday_id,hidden,
                                        organizer_external_id,availability,privacy_level,url,last_modified,modified_properties,external_tracking_status,external_id,external_mod_tag,unique_identifier,external_schedule_id,external_rep,response_comment) 
                                        Values('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},{8},{9},0,0,0,0,0,-1,0,null,0,0,null,{10},0,0,null,null,'{11}',null,null,null)", Util.ReplaceSQL(eEntity.Name), Util.ReplaceSQL(eEntity.Location), Util.ReplaceSQL(eEntity.Description), eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.Start, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? "_float" : "Asia/Shanghai", eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.End, DateTime.Parse("2001-01-01 08:00")), eEntity.IsAllDay ? 1 : 0, eEntity.CalendarID, eEntity.OrigEventID, eEntity.OrigStartDate, PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now), Guid.NewGuid());
                                        }

                                        // The Event insert joins the transaction. The id lookup
                                        // below runs on the same connection and so sees the
                                        // uncommitted row.
                                        Util.ExecuteNoneQuery(calendarConn, sql, tran);

                                        // The new event id is needed before any Recurrence,
                                        // OccurrenceCache, Alarm or exception row can be written.
                                        sql = "Select seq from [sqlite_sequence] where name = 'Event'";
                                        DataTable dt3 = Util.ExecuteQuery(calendarConn, sql);
                                        if (dt3 != null && dt3.Rows.Count > 0)
                                        {
                                            eEntity.ID = Util.GetValue<int>(dt3.Rows[0][0], 1);
                                            if (eEntity.Repeat != RepeatTypes.None)
                                            {
                                                sql = "Insert Into [Recurrence](frequency,interval,week_start,count,cached_end_date,cached_end_date_tz,end_date,specifier,by_month_months,event_id) Values({0},{1},{2},{3},0,null,{4},{5},{6},{7})";
                                                // Uses the same tens and units split of Repeat as
                                                // InsertRepeat.
                                                int frequency = (int)eEntity.Repeat / 10, interval = (int)eEntity.Repeat % 10;
                                                long endDate = 0;

                                                if (!eEntity.RepeatForever)
                                                {
                                                    if (iPhoneVersion < 400)
                                                    {
                                                        endDate = PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.EndRepeatDate, DateTime.Parse(DateTimeFrom2001));
                                                    }
                                                    else
                                                    {
                                                        endDate = PriviZo.SDK.Utility.Common.GetPhoneTime(eEntity.EndRepeatDate);
                                                    }
                                                }

                                                sql = string.Format(sql, frequency, interval, eEntity.WeekStart, eEntity.RepeatCount, endDate, eEntity.Specifier == null ? "null" : "'" + Util.ReplaceSQL(eEntity.Specifier) + "'", eEntity.By_month_months, eEntity.ID);

                                                Util.ExecuteNoneQuery(calendarConn, sql, tran);
                                            }

                                            // Cache rows, exception dates and the deletes in
                                            // ImportEventExceptionDate go through helpers that do
                                            // not take the transaction argument, while Recurrence
                                            // and Alarm inserts pass tran.
                                            InsertOccurrenceCache(eEntity);

                                            if (eEntity.Alert)
                                            {
                                                sql = "Insert Into [Alarm](trigger_date,trigger_interval,type,entity_id,entity_type) Values(-2147483648,{0},0,{1},{2})";
                                                Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eEntity.AlertBefore, eEntity.ID, 2), tran);

                                                if (eEntity.ReAlertBefore != -1)
                                                {
                                                    Util.ExecuteNoneQuery(calendarConn, string.Format(sql, eEntity.ReAlertBefore, eEntity.ID, 2), tran);
                                                }
                                            }
                                            // Runs after the cache rows exist, so that the deletes
                                            // in ImportEventExceptionDate can remove the cached
                                            // occurrences on exception dates.
                                            ImportEventExceptionDate(eEntity);
                                        }
                                    }
                                }

                                // Commits once per calendar, after all its events are written.
                                tran.Commit();
                            }
                            catch
                            {
                                // Any exception while writing a calendar's events rolls back all
                                // of that calendar's event inserts made with tran. The import then
                                // continues with the next calendar.
                                tran.Rollback();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Turns the comma-separated yyyy-MM-dd list built by AddExceptionToCalendarEntityList back
        /// into stored times. It then inserts an EventExceptionDate row for each date and deletes
        /// the matching OccurrenceCache rows.
        /// </summary>
        private void ImportEventExceptionDate(CalendarEventEntity eEntity)
        {
            // Start's time of day is added to each exception date. With Start at 09:30,
            // "2012-03-05" becomes 2012-03-05 09:30.
            TimeSpan ts = eEntity.Start - eEntity.Start.Date;

            // An empty string means the event has no exceptions, and nothing is written.
            if (eEntity.ExceptionDate != string.Empty)
            {
                List<long> lstDateTime = new List<long>(), lstOcDate = new List<long>();

                string[] str = eEntity.ExceptionDate.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // For all-day events, the EventExceptionDate value uses the DateTimeFrom2001
                // reference, while the cache match uses the default one. Timed events use the
                // default for both.
                if (eEntity.IsAllDay)
                {
                    foreach (string temp in str)
                    {
                        long time = PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Parse(temp).Add(ts), DateTime.Parse(DateTimeFrom2001));
                        long time2 = PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Parse(temp).Add(ts));

                        lstDateTime.Add(time);
                        lstOcDate.Add(time2);
                    }
                }
                else
                {
                    foreach (string temp in str)
                    {
                        long time = PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Parse(temp).Add(ts));
                        long time2 = PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Parse(temp).Add(ts));

                        lstDateTime.Add(time);
                        lstOcDate.Add(time2);
                    }
                }

                string sql = string.Empty;

                // All inserts and deletes are put into one SQL string and run together.
                foreach (long time in lstDateTime)
                {
                    sql += string.Format("insert into EventExceptionDate(event_id,date) values({0},{1});", eEntity.ID, time);
                }


                foreach (long time in lstOcDate)
                {
                    // A cache row matches either on its occurrence_date when it has no occurrence
                    // start date, or on its occurrence_start_date, which covers both the first row
                    // and the later rows of a multi-day all-day event.
                    sql += string.Format("delete from OccurrenceCache where event_id = {0} AND ((occurrence_date = {1} AND occurrence_start_date is null) or occurrence_start_date = {1});", eEntity.ID, time);
                }

                Util.ExecuteNoneQuery(calendarConn, sql);
            }
        }

        /// <summary>
        /// Reference date passed to GetPhoneTime and GetPcTime for all-day times, and for repeat
        /// end dates below version 400.
        /// </summary>
        private const string DateTimeFrom2001 = "2001-01-01 00:00";

        /// <summary>
        /// Exports every event with a cached occurrence, grouped into calendars, with no date limit
        /// and no search key.
        /// </summary>
        public List<CalendarEntity> ExportCalendarList(CalendarSyncCallback callback)
        {
            return ExportCalendarList(DateTime.MinValue, DateTime.MaxValue, string.Empty, callback);
        }

        /// <summary>
        /// Returns one CalendarEntity per calendar_id that has matching events. Each calendar holds
        /// only the events whose first occurrence-cache day lies between the two dates, and that
        /// match key in summary, location or description when key is given.
        /// </summary>
        public List<CalendarEntity> ExportCalendarList(DateTime start, DateTime end, string key, CalendarSyncCallback callback)
        {
            List<CalendarEntity> result = new List<CalendarEntity>();
            Dictionary<int, CalendarEntity> calendars = new Dictionary<int, CalendarEntity>();
            DateTime tempDate;

            // After this swap start holds the later date whatever order the caller used. The day
            // filter below reads it as the upper bound.
            if (start < end)
            {
                tempDate = start;
                start = end;
                end = tempDate;
            }

            string Message = "";

            // Occurrence rows are joined only to filter by day. Only rows with a null
            // occurrence_start_date count, and distinct collapses an event's many matching rows
            // into one.
            string sql = @"Select distinct [Event].* ,[Calendar].title as title
                           From [Event]                            
                           left join [Calendar] 
                           on [Calendar].ROWID =[Event].calendar_id  
                           left join [OccurrenceCache] 
                           on [Event].ROWID = [OccurrenceCache].event_id 
                           Where [OccurrenceCache].occurrence_start_date is null AND ";

            // The key is escaped and then matched as a substring with LIKE in any of the three
            // text columns.
            if (!string.IsNullOrEmpty(key))
            {
                key = PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(key);
                sql += string.Format(@"( summary like '%{0}%' OR location like '%{0}%' OR description like '%{0}%' ) AND ", key);
            }

            // Only events with at least one cache row in the range are returned, so an event with
            // no OccurrenceCache rows never appears.
            sql += string.Format(@"( [OccurrenceCache].day <= {0} AND [OccurrenceCache].day >= {1} )", PriviZo.SDK.Utility.Common.GetPhoneTime(start), PriviZo.SDK.Utility.Common.GetPhoneTime(end));
            sql += " order by [Event].calendar_id,[Event].ROWID ";

            DataTable dt = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sql, calendarConn, ref Message);

            // A query error or an empty result gives an empty list.
            if (string.IsNullOrEmpty(Message) && dt != null && dt.Rows.Count > 0)
            {
                int j = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    if (callback != null)
                    {
                        if (!callback(dt.Rows.Count, j++, "calendar"))
                        {
                            break;
                        }
                    }

                    // A NULL calendar_id groups the event under -1.
                    int cID = Util.GetValue<int>(dr["calendar_id"], -1);

                    if (!calendars.ContainsKey(cID))
                    {
                        calendars.Add(cID, new CalendarEntity());
                        calendars[cID].ID = cID;
                        // A calendar with no title, for example after the left join finds no
                        // Calendar row, is named "Default".
                        calendars[cID].Title = Util.GetValue<string>(dr["title"], "Default");
                    }

                    CalendarEventEntity eEntity = new CalendarEventEntity();
                    eEntity.ID = Util.GetValue<int>(dr["ROWID"], -1);
                    eEntity.Name = Util.GetValue<string>(dr["summary"], string.Empty);
                    eEntity.Location = Util.GetValue<string>(dr["location"], string.Empty);
                    // Line breaks are normalised to CRLF. "a\nb" and "a\r\nb" both become
                    // "a\r\nb".
                    eEntity.Description = Util.GetValue<string>(dr["description"], string.Empty).Replace("\r", "").Replace("\n", "\r\n");
                    eEntity.IsAllDay = Util.GetValue<int>(dr["all_day"], 0) == 1;
                    // A NULL start or end date falls back to the current time. All-day times are
                    // converted with the DateTimeFrom2001 reference and timed ones with the
                    // default reference.
                    eEntity.Start = eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPcTime(Util.GetValue<long>(dr["start_date"], PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now)), DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPcTime(Util.GetValue<long>(dr["start_date"], PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now)));
                    eEntity.End = eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPcTime(Util.GetValue<long>(dr["end_date"], PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now)), DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPcTime(Util.GetValue<long>(dr["end_date"], PriviZo.SDK.Utility.Common.GetPhoneTime(DateTime.Now)));

                    eEntity.TimeZone = Util.GetValue<string>(dr["start_tz"], "_float");
                    eEntity.CalendarID = Util.GetValue<int>(dr["calendar_id"], -1);
                    eEntity.OrigEventID = Util.GetValue<int>(dr["orig_event_id"], -1);
                    eEntity.OrigStartDate = Util.GetValue<long>(dr["orig_start_date"], -1);

                    // Each event costs two more queries, one for the Recurrence row and one for
                    // the Alarm rows.
                    SelectRepeat(eEntity);
                    SelectAlert(eEntity);

                    calendars[cID].EventList.Add(eEntity);
                }
            }

            // The calendars come from the dictionary's values, so a calendar appears only if at
            // least one of its events passed the filter.
            foreach (CalendarEntity cEntity in calendars.Values)
            {
                result.Add(cEntity);
            }

            return result;
        }

        /// <summary>
        /// Returns true when any stored event equals eEntity on the fourteen compared fields,
        /// including CalendarID and TimeZone.
        /// </summary>
        private bool CheckEventExists(List<CalendarEventEntity> lstEntity, CalendarEventEntity eEntity)
        {
            bool result = false;

            foreach (CalendarEventEntity temp in lstEntity)
            {
                if (temp.Name == eEntity.Name && 
                    temp.Location == eEntity.Location && 
                    temp.Start == eEntity.Start && 
                    temp.End == eEntity.End && 
                    temp.Repeat == eEntity.Repeat && 
                    temp.RepeatForever == eEntity.RepeatForever && 
                    temp.Description == eEntity.Description && 
                    temp.EndRepeatDate == eEntity.EndRepeatDate && 
                    temp.IsAllDay == eEntity.IsAllDay && 
                    temp.Alert == eEntity.Alert && 
                    temp.AlertBefore == eEntity.AlertBefore && 
                    temp.ReAlertBefore == eEntity.ReAlertBefore && 
                    temp.CalendarID == eEntity.CalendarID && 
                    temp.TimeZone == eEntity.TimeZone)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Used by ImportCalendarList to load every stored event for the duplicate check.
        /// </summary>
        public List<CalendarEventEntity> ExportCalendarEventList(CalendarSyncCallback callback)
        {
            return ExportCalendarEventList(DateTime.MinValue, DateTime.MaxValue, string.Empty, callback);
        }

        /// <summary>
        /// Uses the same query and filter as ExportCalendarList, but returns the events as a flat
        /// list in calendar_id then ROWID order, without building calendar objects.
        /// </summary>
        public List<CalendarEventEntity> ExportCalendarEventList(DateTime start, DateTime end, string key, CalendarSyncCallback callback)
        {
            List<CalendarEventEntity> result = new List<CalendarEventEntity>();

            DateTime tempDate;

            if (start < end)
            {
                tempDate = start;
                start = end;
                end = tempDate;
            }

            string Message = "";

            string sql = @"Select distinct [Event].* ,[Calendar].title as title
                           From [Event]                            
                           left join [Calendar] 
                           on [Calendar].ROWID =[Event].calendar_id  
                           left join [OccurrenceCache] 
                           on [Event].ROWID = [OccurrenceCache].event_id 
                           Where [OccurrenceCache].occurrence_start_date is null AND ";

            if (!string.IsNullOrEmpty(key))
            {
                key = PriviZo.SDK.Utility.SQLiteClass.ReplaceSQL(key);
                sql += string.Format(@"( summary like '%{0}%' OR location like '%{0}%' OR description like '%{0}%' ) AND ", key);
            }

            sql += string.Format(@"( [OccurrenceCache].day <= {0} AND [OccurrenceCache].day >= {1} )", PriviZo.SDK.Utility.Common.GetPhoneTime(start), PriviZo.SDK.Utility.Common.GetPhoneTime(end));
            sql += " order by [Event].calendar_id,[Event].ROWID ";

            DataTable dt = PriviZo.SDK.Utility.SQLiteClass.ExecuteSQL(sql, calendarConn, ref Message);

            // The callback gets a 0-based position here, unlike the 1-based positions in
            // ImportCalendarList. Returning false stops the read and returns the events gathered
            // so far.
            if (string.IsNullOrEmpty(Message) && dt != null && dt.Rows.Count > 0)
            {
                int j = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    if (callback != null)
                    {
                        if (!callback(dt.Rows.Count, j++, "calendar"))
                        {
                            break;
                        }
                    }

                    int cID = PriviZo.SDK.Utility.Common.DBConvertTo<int>(dr["calendar_id"], -1);

                    CalendarEventEntity eEntity = new CalendarEventEntity();
                    eEntity.ID = PriviZo.SDK.Utility.Common.DBConvertTo<int>(dr["ROWID"], -1);
                    eEntity.Name = PriviZo.SDK.Utility.Common.DBConvertTo<string>(dr["summary"], string.Empty);
                    eEntity.Location = PriviZo.SDK.Utility.Common.DBConvertTo<string>(dr["location"], string.Empty);
                    eEntity.Description = PriviZo.SDK.Utility.Common.DBConvertTo<string>(dr["description"], string.Empty).Replace("\r", "").Replace("\n", "\r\n");
                    eEntity.IsAllDay = PriviZo.SDK.Utility.Common.DBConvertTo<int>(dr["all_day"], 0) == 1;
                    // This overload has no fallback to the current time. A NULL start or end is
                    // passed to GetPcTime as whatever DBConvertToInt64 returns for it.
                    eEntity.Start = eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(dr["start_date"]), DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(dr["start_date"]));
                    eEntity.End = eEntity.IsAllDay ? PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(dr["end_date"]), DateTime.Parse(DateTimeFrom2001)) : PriviZo.SDK.Utility.Common.GetPcTime(PriviZo.SDK.Utility.Common.DBConvertToInt64(dr["end_date"]));
                    eEntity.TimeZone = PriviZo.SDK.Utility.Common.DBConvertTo<string>(dr["start_tz"], "_float");
                    eEntity.CalendarID = PriviZo.SDK.Utility.Common.DBConvertTo<int>(dr["calendar_id"], -1);
                    eEntity.OrigEventID = PriviZo.SDK.Utility.Common.DBConvertTo<int>(dr["orig_event_id"], -1);
                    eEntity.OrigStartDate = PriviZo.SDK.Utility.Common.DBConvertTo<long>(dr["orig_start_date"], -1);

                    SelectRepeat(eEntity);
                    SelectAlert(eEntity);

                    result.Add(eEntity);
                }
            }

            // Never null. It is empty when the query fails, finds nothing, or the callback stops
            // at the first row.
            return result;
        }

        #endregion
    }

}
