/*
 * Serializable, fully mutable record of a single calendar entry: summary, location, description,
 * optional start and end dates, a start time-zone string and an all-day flag, each behind a plain
 * get/set property.
 */
using System;

namespace PriviZo.Functions.WebBackup
{
    [Serializable]
    public class CalendarDTO
    {
        private int rowid;

        private string summary;

        private string location;

        private string description;

        /// <summary>
        /// Nullable, so a missing date stays null rather than falling back to DateTime.MinValue;
        /// the same holds for end_date.
        /// </summary>
        private DateTime? start_date;

        private DateTime? end_date;

        /// <summary>
        /// Holds "_float" until StartTimeZone is assigned; the other fields start at their type
        /// defaults.
        /// </summary>
        private string start_tz = "_float";

        private bool all_day;

        public int Rowid
        {
            get { return this.rowid; }
            set { this.rowid = value; }
        }

        public string Summary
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

        public DateTime? StartDate
        {
            get { return this.start_date; }
            set { this.start_date = value; }
        }

        public string StartTimeZone
        {
            get { return this.start_tz; }
            set { this.start_tz = value; }
        }

        public DateTime? EndDate
        {
            get { return this.end_date; }
            set { this.end_date = value; }
        }

        public bool IsAllDay
        {
            get { return this.all_day; }
            set { this.all_day = value; }
        }
    }
}
