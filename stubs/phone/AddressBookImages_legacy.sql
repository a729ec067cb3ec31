-- Sample phone: the contact photos below version 400 (AddressBookImages.sqlitedb), the single ABImage
-- table ImageDB creates for versions 1 to 3; no contact has a photo yet.
CREATE TABLE ABImage (record_id INTEGER, format INTEGER, crop_x INTEGER, crop_y INTEGER, crop_width INTEGER,
  crop_height INTEGER, data TEXT);
