// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// SMS/MMS: thread base class, records and the reader of mmssms.db.
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.Base.SMS
{
    public partial class BaseSmsThreadRecord : BaseMsgThreadRecord
    {
        public int msgcount;
        public int unreadcount;
        public bool read;
    }

    /// <summary>An SMS/MMS thread. Contact names of its numbers are filled through OnLoadName.</summary>
    public abstract partial class BaseSmsThread<T> : BaseMsgThread<T> where T : BaseSmsThreadRecord, new()
    {
        protected BaseSmsThread()
        {
        }

        protected BaseSmsThread(T record)
            : base(record)
        {
        }

        /// <summary>Fills the number's contact; the base leaves it as it is.</summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public int MessageCount
        {
            get { return Record.msgcount; }
            set { Record.msgcount = value; }
        }

        public int UnreadCount { get { return Record.unreadcount; } }

        public bool Read { get { return Record.read; } }

        /// <summary>The thread's numbers, with the contact names looked up for those that have none yet.</summary>
        public IMsgNumber[] NumberInfos
        {
            get
            {
                List<IMsgNumber> list = new List<IMsgNumber>();
                foreach (MsgNumber number in Record.numberInfos)
                {
                    if (string.IsNullOrEmpty(number.ContactName))
                        OnLoadName(number);
                    list.Add(number);
                }
                return list.ToArray();
            }
        }

        /// <summary>The contact names of the numbers (the number where none is known), joined by ", ".</summary>
        public string ContactName
        {
            get
            {
                List<string> names = new List<string>();
                foreach (IMsgNumber number in NumberInfos)
                    names.Add(string.IsNullOrEmpty(number.ContactName) ? number.Number : number.ContactName);
                return string.Join(", ", names.ToArray());
            }
        }
    }

    /// <summary>
    /// One message of mmssms.db: a row of "sms", or a row of "pdu" with its parts and addresses
    /// (then pdu and parts are set).
    /// </summary>
    public partial class AndroidSmsRecord : DataRecord
    {
        /// <summary>The MMS header (a row of "pdu").</summary>
        public class pdutable
        {
            public int _id;
            public int thread_id;
            public int msg_box;
            public int m_type;
            public string m_id;
            public string sub;
            public int sub_cs;
            public string ct_t;
            public int m_size;
            public DateTime date;
        }

        /// <summary>One part of an MMS (a row of "part"). _data is the part's file on the phone.</summary>
        public class parttable
        {
            public int _id;
            public int mid;
            public int seq;
            public string ct;
            public string name;
            public string cl;
            public string _data;
            public string text;
            public bool isdeleted;
        }

        /// <summary>One address of an MMS (a row of "addr"): type 137 from, 151 to, 130 cc, 129 bcc.</summary>
        public class addrtable
        {
            public int _id;
            public int msg_id;
            public string address;
            public int type;
        }

        public int id;
        public int thread_id;
        /// <summary>The other party: the sender of a received message, the recipients (";"-joined) of a sent one.</summary>
        public string number;
        public string subject;
        public string body;
        public DateTime time;
        public SmsType smstype;
        public SmsSendState sendstate;
        public bool read;
        public bool locked;
        public pdutable pdu;
        public parttable[] parts;
        public addrtable[] addrs;
    }

    /// <summary>
    /// Reads a copy of the phone's mmssms.db (threads, canonical_addresses, sms, pdu, part, addr).
    /// Rows with a non-zero "deleted" column, where the table has one, come back as recovered.
    /// </summary>
    public partial class AndroidSMSDB : AndroidDB
    {
        public AndroidSMSDB(string path, bool writable)
            : base(path, "threads", writable)
        {
        }

        /// <summary>The threads, newest first, with their numbers from canonical_addresses.</summary>
        public List<BaseSmsThreadRecord> GetThreads()
        {
            Dictionary<long, string> addresses = new Dictionary<long, string>();
            if (HasTable("canonical_addresses"))
            {
                using (SqliteCommand cmd = new SqliteCommand("SELECT _id, address FROM canonical_addresses", Connection))
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        addresses[Long(r, 0)] = Text(r, 1);
                }
            }

            HashSet<string> cols = Columns("threads");
            string sql = "SELECT _id, " + Col(cols, "date") + ", " + Col(cols, "message_count") + ", "
                + Col(cols, "recipient_ids") + ", " + Col(cols, "snippet") + ", "
                + Col(cols, "read") + ", " + Col(cols, "deleted")
                + " FROM threads ORDER BY " + Col(cols, "date") + " DESC, _id";
            List<BaseSmsThreadRecord> list = new List<BaseSmsThreadRecord>();
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    BaseSmsThreadRecord record = new BaseSmsThreadRecord();
                    record.id = (int)Long(r, 0);
                    record.time = FromMilliseconds(Long(r, 1));
                    record.msgcount = (int)Long(r, 2);
                    string ids = Text(r, 3);
                    if (ids != null)
                    {
                        foreach (string part in ids.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            long addrId;
                            string address;
                            if (long.TryParse(part, out addrId) && addresses.TryGetValue(addrId, out address))
                                record.numberInfos.Add(address);
                        }
                    }
                    record.snippet = Text(r, 4);
                    record.read = r.IsDBNull(5) || Long(r, 5) != 0;
                    record.IsRecovered = Long(r, 6) != 0;
                    list.Add(record);
                }
            }
            foreach (BaseSmsThreadRecord record in list)
                record.unreadcount = CountUnread(record.id);
            return list;
        }

        int CountUnread(int threadId)
        {
            int count = 0;
            foreach (string table in new string[] { "sms", "pdu" })
            {
                if (!HasTable(table))
                    continue;
                using (SqliteCommand cmd = new SqliteCommand("SELECT count(*) FROM " + table + " WHERE thread_id = @id AND read = 0", Connection))
                {
                    cmd.Parameters.AddWithValue("@id", threadId);
                    count += Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return count;
        }

        /// <summary>The SMS and MMS of a thread, oldest first.</summary>
        public List<AndroidSmsRecord> GetItems(IMsgThread thread)
        {
            List<AndroidSmsRecord> list = new List<AndroidSmsRecord>();
            if (HasTable("sms"))
                ReadSms(thread.Id, list);
            if (HasTable("pdu"))
                ReadMms(thread.Id, list);
            list.Sort(delegate(AndroidSmsRecord a, AndroidSmsRecord b)
            {
                int result = a.time.CompareTo(b.time);
                return result != 0 ? result : a.id.CompareTo(b.id);
            });
            return list;
        }

        void ReadSms(int threadId, List<AndroidSmsRecord> list)
        {
            HashSet<string> cols = Columns("sms");
            string sql = "SELECT _id, thread_id, " + Col(cols, "address") + ", " + Col(cols, "date") + ", "
                + Col(cols, "read") + ", " + Col(cols, "status") + ", " + Col(cols, "type") + ", "
                + Col(cols, "subject") + ", " + Col(cols, "body") + ", " + Col(cols, "locked") + ", "
                + Col(cols, "deleted") + " FROM sms WHERE thread_id = @id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            {
                cmd.Parameters.AddWithValue("@id", threadId);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        AndroidSmsRecord record = new AndroidSmsRecord();
                        record.id = (int)Long(r, 0);
                        record.thread_id = (int)Long(r, 1);
                        record.number = Text(r, 2);
                        record.time = FromMilliseconds(Long(r, 3));
                        record.read = Long(r, 4) != 0;
                        int type = (int)Long(r, 6);
                        record.smstype = SmsTypeOf(type);
                        record.sendstate = SendStateOf(type, r.IsDBNull(5) ? -1 : (int)Long(r, 5));
                        record.subject = Text(r, 7);
                        record.body = Text(r, 8);
                        record.locked = Long(r, 9) != 0;
                        record.IsRecovered = Long(r, 10) != 0;
                        list.Add(record);
                    }
                }
            }
        }

        void ReadMms(int threadId, List<AndroidSmsRecord> list)
        {
            HashSet<string> cols = Columns("pdu");
            string sql = "SELECT _id, thread_id, " + Col(cols, "date") + ", " + Col(cols, "msg_box") + ", "
                + Col(cols, "read") + ", " + Col(cols, "m_id") + ", " + Col(cols, "sub") + ", "
                + Col(cols, "sub_cs") + ", " + Col(cols, "ct_t") + ", " + Col(cols, "m_type") + ", "
                + Col(cols, "m_size") + ", " + Col(cols, "locked") + ", " + Col(cols, "deleted")
                + " FROM pdu WHERE thread_id = @id";
            List<AndroidSmsRecord> found = new List<AndroidSmsRecord>();
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            {
                cmd.Parameters.AddWithValue("@id", threadId);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        AndroidSmsRecord record = new AndroidSmsRecord();
                        AndroidSmsRecord.pdutable pdu = new AndroidSmsRecord.pdutable();
                        pdu._id = (int)Long(r, 0);
                        pdu.thread_id = (int)Long(r, 1);
                        // pdu.date is in seconds.
                        pdu.date = FromMilliseconds(Long(r, 2) * 1000);
                        pdu.msg_box = (int)Long(r, 3);
                        pdu.m_id = Text(r, 5);
                        pdu.sub = Text(r, 6);
                        pdu.sub_cs = (int)Long(r, 7);
                        pdu.ct_t = Text(r, 8);
                        pdu.m_type = (int)Long(r, 9);
                        pdu.m_size = (int)Long(r, 10);
                        record.pdu = pdu;
                        record.id = pdu._id;
                        record.thread_id = pdu.thread_id;
                        record.time = pdu.date;
                        record.read = Long(r, 4) != 0;
                        record.subject = pdu.sub;
                        record.smstype = SmsTypeOf(pdu.msg_box);
                        record.sendstate = pdu.msg_box == 4 ? SmsSendState.Queued : SmsSendState.None;
                        record.locked = Long(r, 11) != 0;
                        record.IsRecovered = Long(r, 12) != 0;
                        found.Add(record);
                    }
                }
            }
            foreach (AndroidSmsRecord record in found)
            {
                record.addrs = ReadAddrs(record.id);
                record.parts = ReadParts(record.id, record.IsRecovered);
                record.number = MmsNumber(record);
                StringBuilder body = new StringBuilder();
                foreach (AndroidSmsRecord.parttable part in record.parts)
                {
                    if (part.ct == "text/plain" && part.text != null)
                        body.Append(part.text);
                }
                record.body = body.ToString();
                list.Add(record);
            }
        }

        AndroidSmsRecord.addrtable[] ReadAddrs(int msgId)
        {
            List<AndroidSmsRecord.addrtable> list = new List<AndroidSmsRecord.addrtable>();
            if (!HasTable("addr"))
                return list.ToArray();
            using (SqliteCommand cmd = new SqliteCommand("SELECT _id, msg_id, address, type FROM addr WHERE msg_id = @id ORDER BY _id", Connection))
            {
                cmd.Parameters.AddWithValue("@id", msgId);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        AndroidSmsRecord.addrtable addr = new AndroidSmsRecord.addrtable();
                        addr._id = (int)Long(r, 0);
                        addr.msg_id = (int)Long(r, 1);
                        addr.address = Text(r, 2);
                        addr.type = (int)Long(r, 3);
                        list.Add(addr);
                    }
                }
            }
            return list.ToArray();
        }

        AndroidSmsRecord.parttable[] ReadParts(int msgId, bool isdeleted)
        {
            List<AndroidSmsRecord.parttable> list = new List<AndroidSmsRecord.parttable>();
            if (!HasTable("part"))
                return list.ToArray();
            HashSet<string> cols = Columns("part");
            string sql = "SELECT _id, mid, " + Col(cols, "seq") + ", " + Col(cols, "ct") + ", "
                + Col(cols, "name") + ", " + Col(cols, "cl") + ", " + Col(cols, "_data") + ", "
                + Col(cols, "text") + " FROM part WHERE mid = @id ORDER BY " + Col(cols, "seq") + ", _id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            {
                cmd.Parameters.AddWithValue("@id", msgId);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        AndroidSmsRecord.parttable part = new AndroidSmsRecord.parttable();
                        part._id = (int)Long(r, 0);
                        part.mid = (int)Long(r, 1);
                        part.seq = (int)Long(r, 2);
                        part.ct = Text(r, 3);
                        part.name = Text(r, 4);
                        part.cl = Text(r, 5);
                        part._data = Text(r, 6);
                        part.text = Text(r, 7);
                        part.isdeleted = isdeleted;
                        list.Add(part);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>The sender (addr type 137) of a received MMS, the recipients (151) of any other.</summary>
        static string MmsNumber(AndroidSmsRecord record)
        {
            int wanted = record.pdu.msg_box == 1 ? 137 : 151;
            List<string> numbers = new List<string>();
            foreach (AndroidSmsRecord.addrtable addr in record.addrs)
            {
                if (addr.type == wanted && !string.IsNullOrEmpty(addr.address) && addr.address != "insert-address-token")
                    numbers.Add(addr.address);
            }
            return string.Join(";", numbers.ToArray());
        }

        /// <summary>sms.type and pdu.msg_box: 1 inbox, 2 sent, 3 draft, 4 outbox, 5 failed, 6 queued.</summary>
        static SmsType SmsTypeOf(int type)
        {
            switch (type)
            {
                case 2: return SmsType.Sent;
                case 3: return SmsType.Draft;
                case 4: return SmsType.Outbox;
                case 5: return SmsType.Failed;
                case 6: return SmsType.Queued;
                default: return SmsType.Inbox;
            }
        }

        /// <summary>From sms.type and sms.status (-1 none, 0 complete, 32 pending, 64 failed).</summary>
        static SmsSendState SendStateOf(int type, int status)
        {
            if (type == 5 || status >= 64)
                return SmsSendState.Failed;
            if (type == 4 || type == 6 || status == 32)
                return SmsSendState.Queued;
            if (type == 2)
                return SmsSendState.Sent;
            return SmsSendState.None;
        }
    }
}
