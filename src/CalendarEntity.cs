/*
 * Serializable calendar record holding two identifiers, a title, read-only, hidden and
 * color-display flags, a System.Drawing color and the events that belong to it, all exposed as
 * plain properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PriviZo.Functions.WebBackup
{
    [Serializable]
    public class CalendarEntity
    {
        /// <summary>
        /// Both identifiers start at 1 rather than 0 when never assigned.
        /// </summary>
        private int rowid = 1;

        private int store_id = 1;

        private string title = "";

        private bool readOnly;

        private bool hidden;

        private bool colorDisplay;

        /// <summary>
        /// White until another color is set.
        /// </summary>
        private Color color = Color.White;

        private List<CalendarEventEntity> eventList = new List<CalendarEventEntity>();

        public int ID
        {
            get { return this.rowid; }
            set { this.rowid = value; }
        }

        public int StoreID
        {
            get { return this.store_id; }
            set { this.store_id = value; }
        }

        public string Title
        {
            get { return this.title; }
            set { this.title = value; }
        }

        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        public bool Hidden
        {
            get { return this.hidden; }
            set { this.hidden = value; }
        }

        public bool ColorDisplay
        {
            get { return this.colorDisplay; }
            set { this.colorDisplay = value; }
        }

        public Color Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// The setter is internal, so code outside this assembly can change the contents of the
        /// returned list but cannot swap in another list; the list starts empty, not null.
        /// </summary>
        public List<CalendarEventEntity> EventList
        {
            get { return this.eventList; }
            internal set { this.eventList = value; }
        }
    }
}
