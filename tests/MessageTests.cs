/*
 * Tests loading the call log, the SMS/MMS threads and the chats of IWhatsappManager from databases
 * and files seeded on a TestPhone in recovery mode. LoadCalls and LoadSms each open a new device,
 * run the list's Load to the end, and return what was loaded. Get saves an attachment through a
 * FileConsumer under the phone root and reads the bytes back, while Read copies the attachment's
 * own stream. Together they check both ways of fetching against the seeded bytes. The failure
 * tests start the loads themselves and expect WaitDone to be false, including on a second attempt.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    // The call log, SMS/MMS and WhatsApp.
    public class MessageTests
    {
        /// <summary>
        /// calllog.db is read first; the test at 377 shows that the logs table of SamsungLogs is
        /// used when this database is absent.
        /// </summary>
        const string CallLog = "/data/data/com.android.providers.contacts/databases/calllog.db";
        const string SamsungLogs = "/data/data/com.sec.android.provider.logsprovider/databases/logs.db";
        const string MmsSms = "/data/data/com.android.providers.telephony/databases/mmssms.db";
        const string PartFile = "/data/data/com.android.providers.telephony/app_parts/PART_1.jpg";
        /// <summary>
        /// The tests seed a plain SQLite database at this .crypt7 path and expect it to load.
        /// </summary>
        const string WhatsappBackup = "/sdcard/WhatsApp/Databases/msgstore.db.crypt7";
        /// <summary>
        /// These bytes are only compared, never parsed, by the tests. Get and Read must return them
        /// unchanged, and their count of 9 is the media_size given to the chat attachment.
        /// </summary>
        static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };

        // Subsets of the sample's mmssms.sql ("read" is needed: the reader counts unread rows); thread 1 is with +4917612345678.
        const string SmsSchema =
            "CREATE TABLE canonical_addresses (_id INTEGER PRIMARY KEY, address TEXT);" +
            "CREATE TABLE threads (_id INTEGER PRIMARY KEY, date INTEGER, recipient_ids TEXT);" +
            "CREATE TABLE sms (_id INTEGER PRIMARY KEY, thread_id INTEGER, address TEXT, date INTEGER, type INTEGER, body TEXT, deleted INTEGER DEFAULT 0, read INTEGER DEFAULT 1);" +
            "CREATE TABLE pdu (_id INTEGER PRIMARY KEY, thread_id INTEGER, date INTEGER, msg_box INTEGER, m_size INTEGER, read INTEGER DEFAULT 1);" +
            "CREATE TABLE part (_id INTEGER PRIMARY KEY, mid INTEGER, seq INTEGER, ct TEXT, name TEXT, cl TEXT, _data TEXT, text TEXT);" +
            "CREATE TABLE addr (_id INTEGER PRIMARY KEY, msg_id INTEGER, address TEXT, type INTEGER);" +
            "INSERT INTO canonical_addresses VALUES (1, '+4917612345678');" +
            "INSERT INTO threads VALUES (1, 1578160800000, '1');";

        /// <summary>
        /// Turns one call into a single comparable string of number, UTC time, seconds and type.
        /// ToUniversalTime makes the text independent of the machine's time zone. A 245-second
        /// duration prints as "245s" because TotalSeconds is whole.
        /// </summary>
        static string Call(ICallItem c)
        {
            return c.Number + " " + c.Time.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + " " + c.Duration.TotalSeconds + "s " + c.CallType;
        }

        static ICallItemList LoadCalls(TestPhone phone)
        {
            ICallItemList calls = phone.Open().CallManager.CallLog;
            TestPhone.Run(calls.Load(null, null));
            return calls;
        }

        static ISmsManager LoadSms(TestPhone phone)
        {
            ISmsManager sms = phone.Open().SmsManager;
            TestPhone.Run(sms.Threads.Load(null, null));
            return sms;
        }

        static byte[] Get(TestPhone phone, IAttachment attachment)
        {
            // The copy goes under phone.Root, named "got-" plus the attachment's FileName.
            string path = Path.Combine(phone.Root, "got-" + attachment.FileName);
            // The FileConsumer writes the attachment to the path, and the file is read back only
            // after the task has finished.
            TestPhone.Run(attachment.Get(new FileConsumer(path), null, null));
            return File.ReadAllBytes(path);
        }

        static byte[] Read(IAttachment attachment)
        {
            // Reads the attachment through its Open stream instead of a consumer. This fails with
            // a null stream when the attachment has no file.
            using (Stream stream = attachment.Open(FileStreamAccess.Read, FileOptions.None))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        [Fact]
        public void CallLogLoadGivesTheCallsOfCalllogDb()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.Database(CallLog, "CREATE TABLE calls (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER);" +
                    "INSERT INTO calls VALUES (1, '+4915123456789', 1578311100000, 245, 1), (2, '+4917612345678', 1578228000000, 62, 2)," +
                    " (3, '+4989555012', 1578390000000, 0, 3);");

                // Types 1, 2 and 3 are expected as Incoming, Outgoing and Missed. Both sides are
                // sorted by the full string, so the order the load returns does not matter.
                Assert.Equal(new[] { "+4915123456789 2020-01-06 11:45:00 245s Incoming", "+4917612345678 2020-01-05 12:40:00 62s Outgoing",
                    "+4989555012 2020-01-07 09:40:00 0s Missed" }, LoadCalls(phone).Select(Call).OrderBy(c => c));
            }
        }

        [Fact]
        public void CallLogComesFromSamsungLogsDbWhenThePhoneHasNoCalllogDb()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.Database(SamsungLogs, "CREATE TABLE logs (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER);" +
                    "INSERT INTO logs VALUES (1, '+442079460958', 1578400000000, 531, 1);");

                // No calllog.db is seeded, so the single call can only come from the logs table,
                // read through the same columns.
                Assert.Equal("+442079460958 2020-01-07 12:26:40 531s Incoming", Call(LoadCalls(phone).Single()));
            }
        }

        [Fact]
        public void RecoveredCallRepeatingALiveOneIsDropped()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // 2 is a deleted copy of 1; 3 is a deleted call of its own.
                phone.Database(SamsungLogs, "CREATE TABLE logs (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER," +
                    " geocoded_location TEXT, deleted INTEGER);" +
                    "INSERT INTO logs VALUES (1, '+4915123456789', 1578311100000, 245, 1, 'Germany', 0)," +
                    " (2, '+4915123456789', 1578311100000, 245, 1, 'Germany', 1), (3, '+4915123456789', 1578400000000, 30, 2, 'Germany', 1);");

                // Row 2 matches row 1 in everything but _id and deleted, so it is dropped. Row 3
                // differs in date, duration and type, so it is kept even though it is deleted.
                Assert.Equal(new[] { 1, 3 }, LoadCalls(phone).Select(c => c.Id).OrderBy(id => id));
            }
        }

        [Fact]
        public void SmsLoadGivesThreadsWithTheirSmsAndMmsAndTheAttachmentFile()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // The seeded file sits at the path that part 2's _data column names.
                phone.File(PartFile, Picture);
                // Thread 1 reaches its number through recipient_ids '1', which maps to
                // canonical_addresses row 1. The MMS (pdu 1) has a text part and an image part,
                // both with seq 0.
                phone.Database(MmsSms, SmsSchema +
                    "INSERT INTO sms (_id, thread_id, address, date, type, body) VALUES (1, 1, '+4917612345678', 1578157200000, 2, 'How is the holiday?');" +
                    "INSERT INTO pdu (_id, thread_id, date, msg_box, m_size) VALUES (1, 1, 1578160800, 1, 1290);" +
                    "INSERT INTO addr VALUES (1, 1, '+4917612345678', 137);" +
                    "INSERT INTO part VALUES (1, 1, 0, 'text/plain', NULL, 'text_0.txt', NULL, 'Greetings!')," +
                    " (2, 1, 0, 'image/jpeg', 'IMG_0001.jpg', 'IMG_0001.jpg', '" + PartFile + "', NULL);");

                ISmsManager sms = LoadSms(phone);

                ISmsThread thread = sms.Threads.Cast<ISmsThread>().Single();
                // Numbers come from the thread's recipient ids resolved through
                // canonical_addresses, not from the sms address column.
                Assert.Equal(new[] { "+4917612345678" }, thread.Numbers);
                // Joined into one string: xunit compares collection items culture-sensitively, which ignores U+FFFC.
                Assert.Equal("Sent +4917612345678 How is the holiday? | Mms +4917612345678 Greetings!\uFFFC",
                    string.Join(" | ", thread.Items.Cast<ISmsItem>().Select(m => m.SmsType + " " + m.Number + " " + m.Body)));
                // The SMS and the MMS count alike, so 1 + 1 = 2.
                Assert.Equal(2, sms.SMSCount);
                // Last is the MMS, which is the later message. The MediaType filter picks the
                // image among its text and image attachments.
                IAttachment picture = thread.Items.Cast<ISmsItem>().Last().Attachments.Single(a => a.MediaType == MediaType.Picture);
                Assert.Equal(Picture, Get(phone, picture));
            }
        }

        [Fact]
        public void MmsPartsMakeBodyAndAttachmentsWithoutTheSmilPart()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // MMS 1: SMIL layout, a picture named only by its content location, a text.
                // MMS 2: a single picture part, which takes the message size.
                phone.File(PartFile, Picture);
                // MMS 1's parts are ordered by seq: the SMIL part has -1, the picture 0 and the
                // text 1. MMS 2 has one part, whose _data points to a path that is not seeded.
                phone.Database(MmsSms, SmsSchema +
                    "INSERT INTO pdu (_id, thread_id, date, msg_box, m_size) VALUES (1, 1, 1578160800, 1, 1290), (2, 1, 1578160900, 1, 708);" +
                    "INSERT INTO part VALUES (1, 1, -1, 'application/smil', NULL, 'smil.xml', NULL, '<smil/>')," +
                    " (2, 1, 0, 'image/png', NULL, 'photo', '" + PartFile + "', NULL), (3, 1, 1, 'text/plain', NULL, 'text_0.txt', NULL, 'Look!')," +
                    " (4, 2, 0, 'image/jpeg', 'b.jpg', 'b.jpg', '/sdcard/b.jpg', NULL);");

                ISmsItem[] mms = LoadSms(phone).Threads.Cast<ISmsThread>().Single().Items.Cast<ISmsItem>().ToArray();

                // The body follows seq order, with U+FFFC standing in for the picture (seq 0)
                // before the text "Look!" (seq 1). The SMIL part adds nothing.
                Assert.Equal("\uFFFCLook!", mms[0].Body);
                Assert.DoesNotContain(mms[0].Attachments, a => a.MimeType == "application/smil");
                IAttachment photo = mms[0].Attachments.Single(a => a.MediaType == MediaType.Picture);
                // The part has no name and its cl is "photo", so the file name takes the extension
                // of its ct, image/png.
                Assert.Equal("photo.png", photo.FileName);
                Assert.Equal(Picture, Read(photo));
                // The text part has no _data file, so Open returns null instead of a stream.
                Assert.Null(mms[0].Attachments.Single(a => a.MimeType == "text/plain").Open(FileStreamAccess.Read, FileOptions.None));
                // 708 is pdu 2's m_size; the part table has no size column of its own.
                Assert.Equal(708, mms[1].Attachments.Single().Size);
            }
        }

        [Fact]
        public void RecoveredSmsRepeatingALiveOneIsDroppedAndOthersAreCounted()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // 2 is a deleted copy of 1 under another id; 3 is a deleted SMS of its own.
                phone.Database(MmsSms, SmsSchema +
                    "INSERT INTO sms (_id, thread_id, address, date, type, body, deleted) VALUES (1, 1, '+4917612345678', 1578157200000, 1, 'Hi', 0)," +
                    " (2, 1, '+4917612345678', 1578157200000, 1, 'Hi', 1)," +
                    " (3, 1, '+4917612345678', 1578157300000, 1, 'Gone', 1);");

                ISmsManager sms = LoadSms(phone);

                // Row 2 repeats row 1 under another _id and is dropped. "Gone" is kept after "Hi",
                // following their dates.
                Assert.Equal(new[] { "Hi", "Gone" }, sms.Threads.Cast<ISmsThread>().Single().Items.Cast<ISmsItem>().Select(m => m.Body));
                // The dropped copy is not counted, leaving 2: the live SMS and the kept deleted
                // one.
                Assert.Equal(2, sms.SMSCount);
            }
        }

        [Fact]
        public void WhatsappLoadGivesChatsWithMessagesAndTheAttachmentFile()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                phone.File("/sdcard/WhatsApp/Media/WhatsApp Images/IMG-1.jpg", Picture);
                // key_from_me 1 marks message 2 as sent by the phone. chat_list's message_table_id
                // 3 points at the last message. Message 3 is an image whose media_name is found in
                // the WhatsApp Images folder seeded at 479.
                phone.Database(WhatsappBackup,
                    "CREATE TABLE messages (_id INTEGER PRIMARY KEY, key_remote_jid TEXT, key_from_me INTEGER, status INTEGER, data TEXT," +
                    " timestamp INTEGER, media_mime_type TEXT, media_wa_type INTEGER, media_size INTEGER, media_name TEXT, media_caption TEXT);" +
                    "CREATE TABLE chat_list (_id INTEGER PRIMARY KEY, key_remote_jid TEXT, message_table_id INTEGER, subject TEXT);" +
                    "INSERT INTO messages VALUES (1, '4915123456789@s.whatsapp.net', 0, 0, 'Happy new year!', 1577872800000, NULL, 0, 0, NULL, NULL)," +
                    " (2, '4915123456789@s.whatsapp.net', 1, 13, 'Thanks!', 1577873400000, NULL, 0, 0, NULL, NULL)," +
                    " (3, '4915123456789@s.whatsapp.net', 0, 0, NULL, 1577874000000, 'image/jpeg', 1, 9, 'IMG-1.jpg', 'The view');" +
                    "INSERT INTO chat_list VALUES (1, '4915123456789@s.whatsapp.net', 3, NULL);");
                IWhatsappManager whatsapp = phone.Open().Connection.GetService<IWhatsappManager>();

                TestPhone.Run(whatsapp.Threads.Load(null, null));

                IMsgThread chat = whatsapp.Threads.Cast<IMsgThread>().Single();
                // The number is the part of key_remote_jid before '@'.
                Assert.Equal(new[] { "4915123456789" }, chat.Numbers);
                IMsgItem[] messages = chat.Items.Cast<IMsgItem>().ToArray();
                // The sent message has an empty Number, which gives " Thanks!". The media message
                // has a NULL data column, so its caption "The view" becomes its Body.
                Assert.Equal(new[] { "4915123456789 Happy new year!", " Thanks!", "4915123456789 The view" }, messages.Select(m => m.Number + " " + m.Body));
                // MsgCount counts all three rows of messages.
                Assert.Equal(3, whatsapp.MsgCount);
                IAttachment image = messages[2].Attachments.Single();
                Assert.Equal("IMG-1.jpg", image.FileName);
                Assert.Equal(Picture, Get(phone, image));
                // The same attachment is checked through a FileConsumer and through its Open
                // stream.
                Assert.Equal(Picture, Read(image));
                // Setting a message's thread id keeps its own id.
                messages[0].GetType().GetProperty("ThreadId").SetValue(messages[0], 7);
                // The reflection call sets ThreadId to 7, but Id still gives the row's _id, 1.
                Assert.Equal(1, ((IWhatsappMsgItem)messages[0]).Id);
            }
        }

        [Fact]
        public void AnUnreadableDatabaseFailsTheLoadEachTime()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // The same text bytes go to the contacts path, the call log path and the backup
                // path, so all three readers meet a file that is not a database.
                byte[] garbage = System.Text.Encoding.ASCII.GetBytes("not a database");
                phone.File(ContactTests.Contacts2, garbage);
                phone.File(CallLog, garbage);
                phone.File(WhatsappBackup, garbage);
                IMobileDevice device = phone.Open();

                // Contacts, calls and WhatsApp chats: the load fails, and a second load reads again.
                foreach (Func<IAsyncTask> load in new Func<IAsyncTask>[] { () => device.ContactManager.Load(null, null),
                    () => device.CallManager.CallLog.Load(null, null), () => device.Connection.GetService<IWhatsappManager>().Threads.Load(null, null) })
                {
                    // Each call of load builds a new task. A false result on both calls shows that
                    // the first failure does not leave the list marked as loaded.
                    Assert.False(load().Start().WaitDone());
                    Assert.False(load().Start().WaitDone());
                }
            }
        }

        [Fact]
        public void WhatsappLoadFailsWhenThePhoneHasNoBackup()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                // A media file exists but no backup database does, so the load has no chat source.
                phone.File("/sdcard/WhatsApp/Media/WhatsApp Images/IMG-1.jpg", Picture);
                IWhatsappManager whatsapp = phone.Open().Connection.GetService<IWhatsappManager>();

                Assert.False(whatsapp.Threads.Load(null, null).Start().WaitDone());
                // After the failure, both the thread list and the message count stay at 0.
                Assert.Equal(0, whatsapp.Threads.Count);
                Assert.Equal(0, whatsapp.MsgCount);
            }
        }
    }
}
