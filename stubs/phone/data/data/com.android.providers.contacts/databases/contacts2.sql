-- Stands in for the phone's contacts database
-- /data/data/com.android.providers.contacts/databases/contacts2.db (a subset of the real
-- Android ContactsProvider schema). The build makes contacts2.db from this file with sqlite3.
BEGIN TRANSACTION;

CREATE TABLE android_metadata (locale TEXT);
INSERT INTO android_metadata VALUES ('en_US');

CREATE TABLE accounts (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    account_name TEXT,
    account_type TEXT,
    data_set TEXT
);
INSERT INTO accounts VALUES (1, 'vnd.sec.contact.phone', 'vnd.sec.contact.phone', NULL);
INSERT INTO accounts VALUES (2, 'jane.doe@gmail.com', 'com.google', NULL);

CREATE TABLE contacts (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    name_raw_contact_id INTEGER REFERENCES raw_contacts(_id),
    photo_id INTEGER,
    custom_ringtone TEXT,
    send_to_voicemail INTEGER NOT NULL DEFAULT 0,
    times_contacted INTEGER NOT NULL DEFAULT 0,
    last_time_contacted INTEGER,
    starred INTEGER NOT NULL DEFAULT 0,
    has_phone_number INTEGER NOT NULL DEFAULT 0,
    lookup TEXT,
    contact_last_updated_timestamp INTEGER
);
INSERT INTO contacts VALUES (1, 1, NULL, NULL, 0, 5, 1578311100000, 1, 1, '0r1-4E4A3C', 1577900000000);
INSERT INTO contacts VALUES (2, 2, NULL, NULL, 0, 2, 1578228000000, 0, 1, '0r2-5A4C3E', 1577900000000);
INSERT INTO contacts VALUES (4, 4, NULL, NULL, 0, 1, 1578400000000, 0, 1, '3037i1a2b3c4d', 1577900000000);

CREATE TABLE raw_contacts (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    account_id INTEGER REFERENCES accounts(_id),
    sourceid TEXT,
    version INTEGER NOT NULL DEFAULT 1,
    dirty INTEGER NOT NULL DEFAULT 0,
    deleted INTEGER NOT NULL DEFAULT 0,
    contact_id INTEGER REFERENCES contacts(_id),
    custom_ringtone TEXT,
    send_to_voicemail INTEGER NOT NULL DEFAULT 0,
    times_contacted INTEGER NOT NULL DEFAULT 0,
    last_time_contacted INTEGER,
    starred INTEGER NOT NULL DEFAULT 0,
    display_name TEXT,
    display_name_alt TEXT,
    display_name_source INTEGER NOT NULL DEFAULT 0,
    phonetic_name TEXT,
    sort_key TEXT
);
-- display_name_source 40 = structured name. Raw contact 3 is deleted (deleted = 1): it has no
-- aggregate row in contacts any more, so its contact_id is NULL.
INSERT INTO raw_contacts VALUES (1, 1, NULL, 4, 0, 0, 1, 'content://media/internal/audio/media/12', 0, 5, 1578311100000, 1, 'Anna Maria Schmidt', 'Schmidt, Anna Maria', 40, 'AH-nah SHMIT', 'Anna Maria Schmidt');
INSERT INTO raw_contacts VALUES (2, 1, NULL, 2, 0, 0, 2, NULL, 0, 2, 1578228000000, 0, 'Tom Becker', 'Becker, Tom', 40, NULL, 'Tom Becker');
INSERT INTO raw_contacts VALUES (3, 2, '6f2a1c0e8b7d', 3, 1, 1, NULL, NULL, 0, 0, NULL, 0, 'Peter Alt', 'Alt, Peter', 40, NULL, 'Peter Alt');
INSERT INTO raw_contacts VALUES (4, 2, '3b9e77d10a44', 2, 0, 0, 4, NULL, 0, 1, 1578400000000, 0, 'Lisa Wong', 'Wong, Lisa', 40, NULL, 'Lisa Wong');

CREATE TABLE mimetypes (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    mimetype TEXT NOT NULL
);
INSERT INTO mimetypes VALUES (1, 'vnd.android.cursor.item/email_v2');
INSERT INTO mimetypes VALUES (2, 'vnd.android.cursor.item/im');
INSERT INTO mimetypes VALUES (3, 'vnd.android.cursor.item/nickname');
INSERT INTO mimetypes VALUES (4, 'vnd.android.cursor.item/organization');
INSERT INTO mimetypes VALUES (5, 'vnd.android.cursor.item/phone_v2');
INSERT INTO mimetypes VALUES (6, 'vnd.android.cursor.item/sip_address');
INSERT INTO mimetypes VALUES (7, 'vnd.android.cursor.item/name');
INSERT INTO mimetypes VALUES (8, 'vnd.android.cursor.item/postal-address_v2');
INSERT INTO mimetypes VALUES (9, 'vnd.android.cursor.item/identity');
INSERT INTO mimetypes VALUES (10, 'vnd.android.cursor.item/photo');
INSERT INTO mimetypes VALUES (11, 'vnd.android.cursor.item/group_membership');
INSERT INTO mimetypes VALUES (12, 'vnd.android.cursor.item/note');
INSERT INTO mimetypes VALUES (13, 'vnd.android.cursor.item/contact_event');
INSERT INTO mimetypes VALUES (14, 'vnd.android.cursor.item/website');

CREATE TABLE groups (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    account_id INTEGER REFERENCES accounts(_id),
    sourceid TEXT,
    version INTEGER NOT NULL DEFAULT 1,
    dirty INTEGER NOT NULL DEFAULT 0,
    title TEXT,
    notes TEXT,
    system_id TEXT,
    deleted INTEGER NOT NULL DEFAULT 0,
    group_visible INTEGER NOT NULL DEFAULT 0,
    should_sync INTEGER NOT NULL DEFAULT 1,
    auto_add INTEGER NOT NULL DEFAULT 0,
    favorites INTEGER NOT NULL DEFAULT 0,
    group_is_read_only INTEGER NOT NULL DEFAULT 0
);
INSERT INTO groups VALUES (1, 2, '6', 1, 0, 'My Contacts', NULL, 'Contacts', 0, 1, 1, 1, 0, 1);
INSERT INTO groups VALUES (2, 1, NULL, 1, 0, 'Family', 'Close family', NULL, 0, 1, 1, 0, 0, 0);
INSERT INTO groups VALUES (3, 1, NULL, 1, 0, 'Coworkers', NULL, NULL, 0, 1, 1, 0, 0, 0);

-- Column meanings per mimetype (as on Android):
--   name:               data1 display name, data2 given, data3 family, data4 prefix, data5 middle,
--                       data6 suffix, data7 phonetic given, data8 phonetic middle, data9 phonetic family
--   phone_v2:           data1 number, data2 type (1 home, 2 mobile, 3 work, 7 other, 0 custom), data3 label,
--                       data4 normalized number
--   email_v2:           data1 address, data2 type (1 home, 2 work, 3 other, 4 mobile), data3 label
--   postal-address_v2:  data1 formatted, data2 type (1 home, 2 work, 3 other), data3 label, data4 street,
--                       data5 pobox, data6 neighborhood, data7 city, data8 region, data9 postcode, data10 country
--   organization:       data1 company, data2 type (1 work, 2 other), data3 label, data4 title, data5 department
--   im:                 data1 handle, data2 type (1 home, 2 work, 3 other), data5 protocol (0 AIM, 1 MSN,
--                       2 Yahoo, 3 Skype, 4 QQ, 5 Google Talk, 6 ICQ, 7 Jabber, -1 custom), data6 custom protocol
--   website:            data1 url, data2 type (1 homepage, 2 blog, 3 profile, 4 home, 5 work, 6 ftp, 7 other)
--   nickname:           data1 name, data2 type (1 default)
--   note:               data1 note
--   contact_event:      data1 start date (yyyy-MM-dd), data2 type (1 anniversary, 2 other, 3 birthday)
--   group_membership:   data1 groups._id
--   sip_address:        data1 sip address, data2 type (1 home, 2 work, 3 other)
CREATE TABLE data (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    package_id INTEGER,
    mimetype_id INTEGER NOT NULL REFERENCES mimetypes(_id),
    raw_contact_id INTEGER NOT NULL REFERENCES raw_contacts(_id),
    is_primary INTEGER NOT NULL DEFAULT 0,
    is_super_primary INTEGER NOT NULL DEFAULT 0,
    data_version INTEGER NOT NULL DEFAULT 0,
    data1 TEXT, data2 TEXT, data3 TEXT, data4 TEXT, data5 TEXT,
    data6 TEXT, data7 TEXT, data8 TEXT, data9 TEXT, data10 TEXT,
    data11 TEXT, data12 TEXT, data13 TEXT, data14 TEXT, data15 BLOB
);
-- Anna Maria Schmidt: every kind of detail.
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4, data5, data6, data7, data8, data9, data10, data11)
    VALUES (1, 7, 1, 'Anna Maria Schmidt', 'Anna', 'Schmidt', 'Dr.', 'Maria', NULL, 'AH-nah', NULL, 'SHMIT', '1', '0');
INSERT INTO data (_id, mimetype_id, raw_contact_id, is_primary, is_super_primary, data1, data2, data3, data4)
    VALUES (2, 5, 1, 1, 1, '+49 151 23456789', '2', NULL, '+4915123456789');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4)
    VALUES (3, 5, 1, '+49 30 1234567', '3', NULL, '+49301234567');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (4, 1, 1, 'anna.schmidt@example.com', '2', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4, data5, data6, data7, data8, data9, data10)
    VALUES (5, 8, 1, 'Hauptstraße 5' || char(10) || '10115 Berlin' || char(10) || 'Germany', '1', NULL,
            'Hauptstraße 5', NULL, 'Mitte', 'Berlin', 'Berlin', '10115', 'Germany');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4, data5)
    VALUES (6, 4, 1, 'Example GmbH', '1', NULL, 'Project Manager', 'IT');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data5, data6)
    VALUES (7, 2, 1, 'anna.schmidt.skype', '3', NULL, '3', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (8, 14, 1, 'https://anna.example.com', '1', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (9, 3, 1, 'Annie', '1', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1)
    VALUES (10, 12, 1, 'Met at the 2019 trade fair.');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (11, 13, 1, '1985-04-12', '3', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (12, 6, 1, 'anna@sip.example.com', '2', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1)
    VALUES (13, 11, 1, '3');
-- Tom Becker: a member of the Family group.
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data5)
    VALUES (14, 7, 2, 'Tom Becker', 'Tom', 'Becker', NULL);
INSERT INTO data (_id, mimetype_id, raw_contact_id, is_primary, data1, data2, data3, data4)
    VALUES (15, 5, 2, 1, '+49 176 12345678', '2', NULL, '+4917612345678');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1)
    VALUES (16, 11, 2, '2');
-- Peter Alt: deleted on the phone (raw_contacts.deleted = 1).
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (17, 7, 3, 'Peter Alt', 'Peter', 'Alt');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4)
    VALUES (18, 5, 3, '+49 40 7654321', '1', NULL, '+49407654321');
-- Lisa Wong: plain.
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3)
    VALUES (19, 7, 4, 'Lisa Wong', 'Lisa', 'Wong');
INSERT INTO data (_id, mimetype_id, raw_contact_id, data1, data2, data3, data4)
    VALUES (20, 5, 4, '+44 20 7946 0958', '1', NULL, '+442079460958');

CREATE INDEX data_raw_contact_id ON data (raw_contact_id);
CREATE INDEX raw_contacts_contact_id_index ON raw_contacts (contact_id);

COMMIT;
