-- Sample phone: the messages (sms.db), with the tables and columns SMSSync reads and writes.
-- Dates are seconds from 1970-01-01 08:00. The trigger calls read(), which SMSSync registers.
CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT,
  flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, association_id INTEGER,
  height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB,
  recipients BLOB, read INTEGER);
CREATE TABLE msg_group (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, type INTEGER, newest_message INTEGER, unread_count INTEGER, hash INTEGER);
CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT);
CREATE TABLE msg_pieces (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, message_id INTEGER, data BLOB, part_id INTEGER, content_type TEXT);

INSERT INTO msg_group (type, newest_message, unread_count, hash) VALUES (0, 2, 0, 1001), (0, 3, 1, 1002);
INSERT INTO group_member (group_id, address, country) VALUES (1, '+15550100', 'us'), (2, '+15550200', 'us');
INSERT INTO message (address, date, text, flags, replace, group_id, association_id, height, UIFlags, version, country, read)
  VALUES ('+15550100', 1700000000, 'Hello Anna', 3, 0, 1, 0, 0, 0, 0, 'us', 1),
         ('+15550100', 1700000060, 'Hi back', 2, 0, 1, 0, 0, 0, 0, 'us', 1),
         ('+15550200', 1700000120, 'Lunch today?', 2, 0, 2, 0, 0, 0, 0, 'us', 0);
CREATE TRIGGER insert_unread_message AFTER INSERT ON message WHEN NOT read(new.flags)
  BEGIN UPDATE msg_group SET unread_count = unread_count + 1 WHERE ROWID = new.group_id; END;
