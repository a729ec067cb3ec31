-- Sample phone: the call history (call_history.db), with the columns CallHistorySync reads and
-- writes. Dates are seconds from 1970-01-01 08:00.
CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER);
INSERT INTO call (address, date, duration, flags, id) VALUES ('+15550100', 1700001000, 65, 5, -1),
  ('+15550200', 1700002000, 0, 4, -1), ('+15550300', 1700003000, 120, 4, -1);
