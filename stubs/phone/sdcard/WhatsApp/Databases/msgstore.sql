-- Stands in for the phone's WhatsApp backup /sdcard/WhatsApp/Databases/msgstore.db.crypt7 (a
-- subset of the classic WhatsApp msgstore.db schema). The sample phone keeps the backup
-- UNENCRYPTED under its .crypt7 name: the build makes msgstore.db.crypt7 from this file with
-- sqlite3, and no stand-in decrypts anything.
BEGIN TRANSACTION;

CREATE TABLE android_metadata (locale TEXT);
INSERT INTO android_metadata VALUES ('en_US');

-- key_remote_jid: chat (<number>@s.whatsapp.net, or <id>@g.us for a group); key_from_me 1 = sent;
-- status 0 received, 4 delivered to server, 5 delivered, 13 read; timestamp and
-- received_timestamp in milliseconds; media_wa_type 0 text, 1 image, 2 audio, 3 video, 4 contact,
-- 5 location; media_name is the file under /sdcard/WhatsApp/Media/WhatsApp Images/ for images;
-- remote_resource: sender in a group chat.
CREATE TABLE messages (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    key_remote_jid TEXT NOT NULL,
    key_from_me INTEGER,
    key_id TEXT NOT NULL,
    status INTEGER,
    needs_push INTEGER,
    data TEXT,
    timestamp INTEGER,
    media_url TEXT,
    media_mime_type TEXT,
    media_wa_type INTEGER,
    media_size INTEGER,
    media_name TEXT,
    media_caption TEXT,
    media_hash TEXT,
    media_duration INTEGER,
    origin INTEGER,
    latitude REAL,
    longitude REAL,
    thumb_image TEXT,
    remote_resource TEXT,
    received_timestamp INTEGER,
    send_timestamp INTEGER,
    receipt_server_timestamp INTEGER,
    receipt_device_timestamp INTEGER,
    raw_data BLOB,
    recipient_count INTEGER
);
CREATE UNIQUE INDEX messages_key_index ON messages (key_remote_jid, key_from_me, key_id);

INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_wa_type, media_size, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (1, '4915123456789@s.whatsapp.net', 0, '3EB0C431C5A6F1E4B7D2', 0, 0, 'Happy new year! Are you back in Berlin?', 1577872800000, 0, 0, 0, 0, NULL, 1577872801000, -1);
INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_wa_type, media_size, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (2, '4915123456789@s.whatsapp.net', 1, '1578000000-1', 13, 0, 'Happy new year! Yes, since yesterday.', 1577873400000, 0, 0, 0, 0, NULL, 1577873400000, -1);
INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_url, media_mime_type, media_wa_type, media_size, media_name, media_caption, media_hash, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (3, '4915123456789@s.whatsapp.net', 0, '3EB0D9A27F3C10BB5E11', 0, 0, NULL, 1577874000000,
            'https://mmg.whatsapp.net/d/f/AnF0sample.enc', 'image/jpeg', 1, 708, 'IMG-20200101-WA0001.jpg',
            'Look at this view', 'pL1Xo2sampleHash=', 0, 0, NULL, 1577874002000, -1);
INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_wa_type, media_size, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (4, '4917612345678-1577836800@g.us', 0, '3EB05E8812AA7C03D9F4', 0, 0, 'Happy new year everyone!', 1577836900000, 0, 0, 0, 0, '4917612345678@s.whatsapp.net', 1577836901000, -1);
INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_wa_type, media_size, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (5, '4917612345678-1577836800@g.us', 1, '1578000000-2', 5, 0, 'Happy new year!', 1577837000000, 0, 0, 0, 0, NULL, 1577837000000, -1);
INSERT INTO messages (_id, key_remote_jid, key_from_me, key_id, status, needs_push, data, timestamp, media_wa_type, media_size, media_name, latitude, longitude, remote_resource, received_timestamp, send_timestamp)
    VALUES (6, '4917612345678-1577836800@g.us', 0, '3EB07711C0FFEE42AB10', 0, 0, NULL, 1577840000000, 5, 0, 'Brandenburg Gate', 52.5163, 13.3777, '4917612345678@s.whatsapp.net', 1577840001000, -1);

-- One row a chat: message_table_id = its newest messages._id; subject = group name (NULL for a
-- one-to-one chat); creation and sort_timestamp in milliseconds.
CREATE TABLE chat_list (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    key_remote_jid TEXT UNIQUE,
    message_table_id INTEGER,
    subject TEXT,
    creation INTEGER,
    last_read_message_table_id INTEGER,
    archived INTEGER,
    sort_timestamp INTEGER
);
INSERT INTO chat_list VALUES (1, '4915123456789@s.whatsapp.net', 3, NULL, NULL, 3, 0, 1577874000000);
INSERT INTO chat_list VALUES (2, '4917612345678-1577836800@g.us', 6, 'Family', 1577836800000, 6, 0, 1577840000000);

COMMIT;
