-- Sample phone: the address book (AddressBook.sqlitedb), with the tables and columns that
-- ContactDB reads and writes. Times are seconds from 2001-01-01 08:00.
CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT,
  FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT,
  Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT,
  CreationDate INTEGER, ModificationDate INTEGER, CompositeNameFallback TEXT, StoreId INTEGER);
CREATE TABLE ABGroup (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, StoreID INTEGER);
CREATE TABLE ABGroupMembers (UID INTEGER PRIMARY KEY, group_id INTEGER, member_type INTEGER, member_id INTEGER);
CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT);
CREATE TABLE ABMultiValueLabel (value TEXT);
CREATE TABLE ABMultiValueEntryKey (value TEXT);
CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT);
CREATE TABLE ABPhoneLastFour (multivalue_id INTEGER PRIMARY KEY, value TEXT);

INSERT INTO ABMultiValueLabel VALUES ('_$!<Mobile>!$_'), ('_$!<Home>!$_'), ('_$!<Work>!$_'), ('_$!<HomePage>!$_');
INSERT INTO ABMultiValueEntryKey VALUES ('Street'), ('City'), ('ZIP'), ('Country'), ('CountryCode'), ('State');
INSERT INTO ABGroup (Name, StoreID) VALUES ('Friends', 0);

INSERT INTO ABPerson (First, Last, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, CreationDate, ModificationDate, StoreId)
  VALUES ('Anna', 'Berg', 'Acme', 'Sales', 'Met at the fair', 0, '-915148800', 'Buyer', 'Annie', 700000000, 700000000, 0);
INSERT INTO ABPerson (First, Last, Kind, CreationDate, ModificationDate, StoreId) VALUES ('Carl', 'Dahl', 0, 700000100, 700000100, 0);
INSERT INTO ABPerson (First, Last, Kind, CreationDate, ModificationDate, StoreId) VALUES ('Carl', 'Dahl', 0, 700000200, 700000200, 0);
INSERT INTO ABGroupMembers (group_id, member_type, member_id) VALUES (1, 0, 1);

INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (1, 3, 0, 1, '+1 555 0100');
INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (1, 4, 0, 3, 'anna@acme.example');
INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (1, 22, 0, 4, 'http://acme.example');
INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (1, 5, 0, 2, NULL);
INSERT INTO ABMultiValueEntry VALUES (4, 1, '1 Main Street'), (4, 2, 'Springfield'), (4, 3, '12345'), (4, 4, 'United States'), (4, 5, 'us');
INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (2, 3, 0, 2, '+1 555 0200');
INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (3, 3, 0, 3, '+1 555 0300');
