#!/usr/bin/env bash
# Builds a sample phone folder for the FolderPhone stand-in: the phone's databases from the SQL
# scripts beside this file, a books folder and a few plain files to back up as custom items.
# Usage: make-phone.sh FOLDER [VERSION]   (VERSION defaults to 400)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
phone=$1
version=${2:-400}
user=mobile
[ "$version" -ge 113 ] || user=root
lib="$phone/private/var/$user/Library"
rm -rf "$phone"
mkdir -p "$lib/AddressBook" "$lib/SMS" "$lib/CallHistory" "$lib/Notes" "$lib/Calendar" \
    "$phone/private/var/mobile/Media/Books" "$phone/private/var/mobile/Media/Recordings/2024"

sqlite3 "$lib/AddressBook/AddressBook.sqlitedb" < "$here/AddressBook.sql"
sqlite3 "$lib/SMS/sms.db" < "$here/sms.sql"
sqlite3 "$lib/CallHistory/call_history.db" < "$here/call_history.sql"
sqlite3 "$lib/Calendar/Calendar.sqlitedb" < "$here/Calendar.sql"
if [ "$version" -ge 400 ]; then
    sqlite3 "$lib/AddressBook/AddressBookImages.sqlitedb" < "$here/AddressBookImages.sql"
    sqlite3 "$lib/Notes/notes.sqlite" < "$here/notes.sql"
else
    sqlite3 "$lib/AddressBook/AddressBookImages.sqlitedb" < "$here/AddressBookImages_legacy.sql"
    sqlite3 "$lib/Notes/notes.db" < "$here/notes_legacy.sql"
fi
# Below version 200 the occurrence cache has no calendar_id and store_id.
if [ "$version" -lt 200 ]; then
    sqlite3 "$lib/Calendar/Calendar.sqlitedb" "ALTER TABLE OccurrenceCache DROP COLUMN calendar_id; ALTER TABLE OccurrenceCache DROP COLUMN store_id;"
fi

echo "A sample book." > "$phone/private/var/mobile/Media/Books/Sample.epub"
echo "<plist/>" > "$phone/private/var/mobile/Media/Books/Books.plist"
echo "First memo" > "$phone/private/var/mobile/Media/Recordings/memo.txt"
echo "Second memo" > "$phone/private/var/mobile/Media/Recordings/2024/memo2.txt"
chmod 600 "$phone/private/var/mobile/Media/Recordings/memo.txt"
echo "$phone"
