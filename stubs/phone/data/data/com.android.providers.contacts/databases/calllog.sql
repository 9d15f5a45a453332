-- Stands in for the phone's call log database
-- /data/data/com.android.providers.contacts/databases/calllog.db (a subset of the real Android
-- CallLogProvider schema). The build makes calllog.db from this file with sqlite3.
BEGIN TRANSACTION;

CREATE TABLE android_metadata (locale TEXT);
INSERT INTO android_metadata VALUES ('en_US');

-- date in milliseconds since 1970 (UTC), duration in seconds,
-- type 1 incoming, 2 outgoing, 3 missed; new 1 = not yet seen; numbertype as phone_v2 data2.
CREATE TABLE calls (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    number TEXT,
    presentation INTEGER NOT NULL DEFAULT 1,
    date INTEGER,
    duration INTEGER,
    type INTEGER,
    new INTEGER,
    name TEXT,
    numbertype INTEGER,
    numberlabel TEXT,
    countryiso TEXT,
    is_read INTEGER,
    geocoded_location TEXT,
    normalized_number TEXT,
    formatted_number TEXT,
    last_modified INTEGER DEFAULT 0
);
INSERT INTO calls VALUES (1, '+4915123456789', 1, 1578311100000, 245, 1, 0, 'Anna Maria Schmidt', 2, NULL, 'DE', 1, 'Germany', '+4915123456789', '+49 151 23456789', 1578311345000);
INSERT INTO calls VALUES (2, '+4917612345678', 1, 1578228000000, 62, 2, 0, 'Tom Becker', 2, NULL, 'DE', 1, 'Germany', '+4917612345678', '+49 176 12345678', 1578228062000);
INSERT INTO calls VALUES (3, '+4989555012', 1, 1578390000000, 0, 3, 1, NULL, 0, NULL, 'DE', 0, 'Munich', '+4989555012', '+49 89 555012', 1578390000000);
INSERT INTO calls VALUES (4, '+442079460958', 1, 1578400000000, 531, 1, 0, 'Lisa Wong', 1, NULL, 'GB', 1, 'London', '+442079460958', '+44 20 7946 0958', 1578400531000);

COMMIT;
