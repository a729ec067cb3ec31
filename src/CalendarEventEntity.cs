/*
 * Serializable, fully mutable record of one calendar event, covering its text, timing, recurrence
 * and alerts, plus the fields OrigEventID, OrigStartDate and ExceptionDate. Unlike CalendarDTO,
 * its start and end are non-nullable DateTime values, so an unset date reads as DateTime.MinValue,
 * and several fields carry non-zero defaults. Each property only reads or writes its backing field
 * with no checks, so callers own any consistency between fields such as Start and End, or
 * RepeatForever and EndRepeatDate.
 */
using System;

namespace PriviZo.Functions.WebBackup
{
    [Serializable]
    public class CalendarEventEntity
    {
        private int rowid = 1;

        private string summary;

        private string location;

        private string description;

        /// <summary>
        /// Non-nullable, so the Start and End of an event that was never given dates both read as
        /// DateTime.MinValue.
        /// </summary>
        private DateTime start;

        private DateTime end;

        /// <summary>
        /// Defaults to the IANA zone name "Asia/Shanghai" until TimeZone is set.
        /// </summary>
        private string timeZone = "Asia/Shanghai";

        private bool all_day;

        private DateTime occurrenceDay;

        private int calendarID;

        /// <summary>
        /// Left unset, this holds the zero value of RepeatTypes.
        /// </summary>
        private RepeatTypes repeat;

        private bool repeatForever;

        private DateTime endRepeatDate;

        /// <summary>
        /// Starts at 1 rather than 0 when never assigned; repeatCount and by_month_months below
        /// start at 0.
        /// </summary>
        private int weekStart = 1;

        private int repeatCount;

        private string specifier;

        private int by_month_months;

        private bool alert;

        /// <summary>
        /// Both alert offsets start at -1, so an assigned 0 can be told apart from a value never
        /// set; the alert flag itself starts false.
        /// </summary>
        private int alertBefore = -1;

        private int reAlertBefore = -1;

        private int orig_event_id;

        /// <summary>
        /// Stored as a long, not a DateTime, unlike the other dates in this class.
        /// </summary>
        private long orig_start_date;

        /// <summary>
        /// Starts as an empty string rather than null, whereas specifier has no initializer and
        /// starts null.
        /// </summary>
        private string exceptionDate = string.Empty;

        public int ID
        {
            get { return this.rowid; }
            set { this.rowid = value; }
        }

        /// <summary>
        /// Name reads and writes the summary field, so the public name and the field name differ.
        /// </summary>
        public string Name
        {
            get { return this.summary; }
            set { this.summary = value; }
        }

        public string Location
        {
            get { return this.location; }
            set { this.location = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public DateTime Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public DateTime End
        {
            get { return this.end; }
            set { this.end = value; }
        }

        public string TimeZone
        {
            get { return this.timeZone; }
            set { this.timeZone = value; }
        }

        public bool IsAllDay
        {
            get { return this.all_day; }
            set { this.all_day = value; }
        }

        public DateTime OccurrenceDay
        {
            get { return this.occurrenceDay; }
            set { this.occurrenceDay = value; }
        }

        public int CalendarID
        {
            get { return this.calendarID; }
            set { this.calendarID = value; }
        }

        public RepeatTypes Repeat
        {
            get { return this.repeat; }
            set { this.repeat = value; }
        }

        public bool RepeatForever
        {
            get { return this.repeatForever; }
            set { this.repeatForever = value; }
        }

        public DateTime EndRepeatDate
        {
            get { return this.endRepeatDate; }
            set { this.endRepeatDate = value; }
        }

        public int WeekStart
        {
            get { return this.weekStart; }
            set { this.weekStart = value; }
        }

        public int RepeatCount
        {
            get { return this.repeatCount; }
            set { this.repeatCount = value; }
        }

        public string Specifier
        {
            get { return this.specifier; }
            set { this.specifier = value; }
        }

        public int By_month_months
        {
            get { return this.by_month_months; }
            set { this.by_month_months = value; }
        }

        public bool Alert
        {
            get { return this.alert; }
            set { this.alert = value; }
        }

        public int AlertBefore
        {
            get { return this.alertBefore; }
            set { this.alertBefore = value; }
        }

        public int ReAlertBefore
        {
            get { return this.reAlertBefore; }
            set { this.reAlertBefore = value; }
        }

        public int OrigEventID
        {
            get { return this.orig_event_id; }
            set { this.orig_event_id = value; }
        }

        public long OrigStartDate
        {
            get { return this.orig_start_date; }
            set { this.orig_start_date = value; }
        }

        public string ExceptionDate
        {
            get { return this.exceptionDate; }
            set { this.exceptionDate = value; }
        }
    }
}
