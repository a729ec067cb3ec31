-- Sample phone: the calendar (Calendar.sqlitedb) of version 400, with the tables and columns
-- CalendarDB reads and writes. Dates are seconds from 2001-01-01 08:00.
CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, store_id INTEGER, title TEXT, flags INTEGER,
  color_r INTEGER, color_g INTEGER, color_b INTEGER, color_is_display INTEGER, type TEXT,
  supported_entity_types INTEGER, external_id TEXT, external_mod_tag TEXT, external_id_tag TEXT,
  external_rep BLOB, display_order INTEGER, read_only INTEGER, hidden INTEGER);
CREATE TABLE Event (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location TEXT, description TEXT,
  start_date INTEGER, start_tz TEXT, end_date INTEGER, all_day INTEGER, calendar_id INTEGER,
  orig_event_id INTEGER, orig_start_date INTEGER, organizer_id INTEGER, organizer_is_self INTEGER,
  status INTEGER, external_status INTEGER, self_attendee_id INTEGER, sequence_num INTEGER,
  birthday_id INTEGER, hidden INTEGER, organizer_external_id TEXT, availability INTEGER,
  privacy_level INTEGER, url TEXT, last_modified INTEGER, modified_properties INTEGER,
  external_tracking_status INTEGER, external_id TEXT, external_mod_tag TEXT, unique_identifier TEXT,
  external_schedule_id TEXT, external_rep BLOB, response_comment TEXT);
CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, frequency INTEGER, interval INTEGER,
  week_start INTEGER, count INTEGER, cached_end_date INTEGER, cached_end_date_tz TEXT, end_date INTEGER,
  specifier TEXT, by_month_months INTEGER, event_id INTEGER);
CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, trigger_date INTEGER, trigger_interval INTEGER,
  type INTEGER, entity_id INTEGER, entity_type INTEGER);
CREATE TABLE OccurrenceCache (day REAL, event_id INTEGER, calendar_id INTEGER, store_id INTEGER,
  occurrence_date REAL, occurrence_start_date REAL);
CREATE TABLE EventExceptionDate (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, event_id INTEGER, date INTEGER);

INSERT INTO Calendar (store_id, title, flags, color_r, color_g, color_b, color_is_display, supported_entity_types, display_order)
  VALUES (1, 'Home', 0, 200, 30, 30, 1, 0, 0);
INSERT INTO Event (summary, location, description, start_date, start_tz, end_date, all_day, calendar_id, unique_identifier, last_modified)
  VALUES ('Dentist', 'Main Street', 'Check-up', 700020000, 'UTC', 700023600, 0, 1, 'E1', 700000000),
         ('Holiday', '', '', 700099200, '_float', 700185600, 1, 1, 'E2', 700000000),
         ('Team call', 'Office', 'Weekly', 700110000, 'UTC', 700113600, 0, 1, 'E3', 700000000);
INSERT INTO Recurrence (frequency, interval, week_start, count, cached_end_date, end_date, specifier, by_month_months, event_id)
  VALUES (2, 1, 0, 0, 0, 0, NULL, 0, 3);
INSERT INTO Alarm (trigger_date, trigger_interval, type, entity_id, entity_type) VALUES (-2147483648, -900, 0, 1, 2);
INSERT INTO OccurrenceCache VALUES (699984000, 1, 1, 1, 700020000, NULL), (700070400, 2, 1, 1, 700099200, NULL),
  (700070400, 3, 1, 1, 700110000, NULL);
