-- Sample phone: the notes below version 400 (notes.db), the Note and note_bodies tables NoteSync
-- reads and writes. Dates are seconds from 2001-01-01 08:00.
CREATE TABLE Note (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, creation_date INTEGER, title TEXT, summary TEXT,
  contains_cjk INTEGER, modification_date INTEGER, author TEXT, content_type INTEGER);
CREATE TABLE note_bodies (note_id INTEGER UNIQUE, data TEXT);
INSERT INTO Note (creation_date, title, summary, contains_cjk, modification_date, content_type) VALUES (700000000, 'Old note', 'Kept', 0, 700000000, 0);
INSERT INTO note_bodies VALUES (1, 'Kept since long ago');
