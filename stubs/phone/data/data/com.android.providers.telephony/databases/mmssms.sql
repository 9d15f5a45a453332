-- Stands in for the phone's SMS/MMS database
-- /data/data/com.android.providers.telephony/databases/mmssms.db (a subset of the real Android
-- TelephonyProvider schema). The build makes mmssms.db from this file with sqlite3.
BEGIN TRANSACTION;

CREATE TABLE android_metadata (locale TEXT);
INSERT INTO android_metadata VALUES ('en_US');

CREATE TABLE canonical_addresses (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    address TEXT
);
INSERT INTO canonical_addresses VALUES (1, '+4915123456789');
INSERT INTO canonical_addresses VALUES (2, '+4917612345678');

-- date in milliseconds; recipient_ids: space-separated canonical_addresses._id values.
CREATE TABLE threads (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    date INTEGER DEFAULT 0,
    message_count INTEGER DEFAULT 0,
    recipient_ids TEXT,
    snippet TEXT,
    snippet_cs INTEGER DEFAULT 0,
    read INTEGER DEFAULT 1,
    archived INTEGER DEFAULT 0,
    type INTEGER DEFAULT 0,
    error INTEGER DEFAULT 0,
    has_attachment INTEGER DEFAULT 0
);
INSERT INTO threads VALUES (1, 1578305400000, 3, '1', 'See you at 7 then!', 0, 1, 0, 0, 0, 0);
INSERT INTO threads VALUES (2, 1578160800000, 2, '2', 'Holiday', 106, 0, 0, 0, 0, 1);

-- date in milliseconds; type 1 inbox (received), 2 sent; read 1 = read; status -1 none, 0 delivered.
CREATE TABLE sms (
    _id INTEGER PRIMARY KEY,
    thread_id INTEGER,
    address TEXT,
    person INTEGER,
    date INTEGER,
    date_sent INTEGER DEFAULT 0,
    protocol INTEGER,
    read INTEGER DEFAULT 0,
    status INTEGER DEFAULT -1,
    type INTEGER,
    reply_path_present INTEGER,
    subject TEXT,
    body TEXT,
    service_center TEXT,
    locked INTEGER DEFAULT 0,
    error_code INTEGER DEFAULT 0,
    seen INTEGER DEFAULT 0
);
INSERT INTO sms VALUES (1, 1, '+4915123456789', NULL, 1578304800000, 1578304795000, 0, 1, -1, 1, 0, NULL, 'Hi! Dinner on Friday?', '+491770610000', 0, 0, 1);
INSERT INTO sms VALUES (2, 1, '+4915123456789', NULL, 1578305100000, 0, NULL, 1, 0, 2, NULL, NULL, 'Sure, where and when?', NULL, 0, 0, 1);
INSERT INTO sms VALUES (3, 1, '+4915123456789', NULL, 1578305400000, 1578305398000, 0, 1, -1, 1, 0, NULL, 'See you at 7 then!', '+491770610000', 1, 0, 1);
INSERT INTO sms VALUES (4, 2, '+4917612345678', NULL, 1578157200000, 0, NULL, 1, 0, 2, NULL, NULL, 'How is the holiday going?', NULL, 0, 0, 1);

-- MMS headers. date in SECONDS; msg_box 1 inbox, 2 sent; m_type 132 retrieve-conf (received),
-- 128 send-req (sent); sub_cs 106 = UTF-8; m_size in bytes.
CREATE TABLE pdu (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    thread_id INTEGER,
    date INTEGER,
    date_sent INTEGER DEFAULT 0,
    msg_box INTEGER,
    read INTEGER DEFAULT 0,
    m_id TEXT,
    sub TEXT,
    sub_cs INTEGER,
    ct_t TEXT,
    m_cls TEXT,
    m_type INTEGER,
    v INTEGER,
    m_size INTEGER,
    pri INTEGER,
    tr_id TEXT,
    locked INTEGER DEFAULT 0,
    seen INTEGER DEFAULT 0,
    text_only INTEGER DEFAULT 0
);
INSERT INTO pdu VALUES (1, 2, 1578160800, 1578160790, 1, 0, 'mms-20200104-0001@mms.example.net', 'Holiday', 106, 'application/vnd.wap.multipart.related', 'personal', 132, 18, 1290, 129, 'T16f8c2a9b01', 0, 1, 0);

-- MMS parts (mid = pdu._id). seq -1 is the SMIL layout; text parts keep their text in "text",
-- chset 106 = UTF-8; media parts keep their file on the phone in _data.
CREATE TABLE part (
    _id INTEGER PRIMARY KEY AUTOINCREMENT,
    mid INTEGER,
    seq INTEGER DEFAULT 0,
    ct TEXT,
    name TEXT,
    chset INTEGER,
    cd TEXT,
    fn TEXT,
    cid TEXT,
    cl TEXT,
    ctt_s INTEGER,
    ctt_t TEXT,
    _data TEXT,
    text TEXT
);
INSERT INTO part VALUES (1, 1, -1, 'application/smil', NULL, NULL, NULL, NULL, '<smil>', 'smil.xml', NULL, NULL, NULL,
    '<smil><head><layout><root-layout width="320px" height="480px"/><region id="Image" left="0" top="0" width="320px" height="320px" fit="meet"/><region id="Text" left="0" top="320" width="320px" height="160px" fit="meet"/></layout></head><body><par dur="5000ms"><img src="IMG_0001.jpg" region="Image"/><text src="text_0.txt" region="Text"/></par></body></smil>');
INSERT INTO part VALUES (2, 1, 0, 'text/plain', NULL, 106, NULL, NULL, '<text_0>', 'text_0.txt', NULL, NULL, NULL, 'Greetings from the beach!');
INSERT INTO part VALUES (3, 1, 0, 'image/jpeg', 'IMG_0001.jpg', NULL, NULL, NULL, '<IMG_0001>', 'IMG_0001.jpg', NULL, NULL,
    '/data/data/com.android.providers.telephony/app_parts/PART_1.jpg', NULL);

-- MMS addresses (msg_id = pdu._id). type 137 from, 151 to; charset 106 = UTF-8.
CREATE TABLE addr (
    _id INTEGER PRIMARY KEY,
    msg_id INTEGER,
    contact_id INTEGER,
    address TEXT,
    type INTEGER,
    charset INTEGER
);
INSERT INTO addr VALUES (1, 1, NULL, '+4917612345678', 137, 106);
INSERT INTO addr VALUES (2, 1, NULL, '+4916011122233', 151, 106);

COMMIT;
