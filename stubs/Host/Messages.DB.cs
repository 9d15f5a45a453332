// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// Readers of the recovered call log (calllog.db "calls", Samsung logs.db "logs") and WhatsApp
// (msgstore.db) databases.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Reads the call log table of a recovered calllog.db ("calls") or Samsung logs.db ("logs",
    /// whose message rows are left out). Rows with a non-zero "deleted" column come back as recovered.
    /// </summary>
    public partial class AndroidCalllogDB : AndroidDB
    {
        public AndroidCalllogDB(string path, string table, bool writable)
            : base(path, table, writable)
        {
        }

        /// <summary>The calls, newest first.</summary>
        public List<BaseCalllogRecord> GetItems()
        {
            HashSet<string> cols = Columns(table);
            string location = cols.Contains("geocoded_location") ? "geocoded_location" : Col(cols, "location");
            string read = cols.Contains("is_read") ? "is_read" : Col(cols, "read");
            string sql = "SELECT _id, " + Col(cols, "number") + ", " + Col(cols, "date") + ", "
                + Col(cols, "duration") + ", " + Col(cols, "type") + ", " + Col(cols, "name") + ", "
                + location + ", " + read + ", " + Col(cols, "deleted")
                + " FROM \"" + table.Replace("\"", "\"\"") + "\"";
            // Samsung's logs table also holds messages: logtype 200 MMS, 300 SMS.
            if (cols.Contains("logtype"))
                sql += " WHERE logtype NOT IN (200, 300)";
            sql += " ORDER BY " + Col(cols, "date") + " DESC, _id";

            List<BaseCalllogRecord> list = new List<BaseCalllogRecord>();
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    BaseCalllogRecord record = new BaseCalllogRecord();
                    record.id = (int)Long(r, 0);
                    record.number = Text(r, 1);
                    record.time = FromMilliseconds(Long(r, 2));
                    record.duration = TimeSpan.FromSeconds(Long(r, 3));
                    record.extcalltype = (int)Long(r, 4);
                    record.calltype = CallTypeOf(record.extcalltype);
                    record.contactName = Text(r, 5);
                    record.location = Text(r, 6);
                    record.read = r.IsDBNull(7) || Long(r, 7) != 0;
                    record.IsRecovered = Long(r, 8) != 0;
                    list.Add(record);
                }
            }
            return list;
        }

        /// <summary>calls.type: 1 incoming, 2 outgoing, 3 missed, 4 voicemail, 5 rejected, 6 blocked.</summary>
        static CallType CallTypeOf(int type)
        {
            switch (type)
            {
                case 2: return CallType.Outgoing;
                case 3: return CallType.Missed;
                case 4: return CallType.Voicemail;
                case 5: return CallType.Rejected;
                case 6: return CallType.Blocked;
                default: return CallType.Incoming;
            }
        }
    }

    /// <summary>
    /// Reads a recovered WhatsApp msgstore.db in the classic schema: chat_list for the chats,
    /// messages for their messages and media. A media file is taken to be on the phone under
    /// /sdcard/WhatsApp/Media/&lt;WhatsApp Images|WhatsApp Video|...&gt;/&lt;media_name&gt;.
    /// </summary>
    public partial class AndroidWhatsappMsgDB : AndroidDB
    {
        const string MediaRoot = "/sdcard/WhatsApp/Media/";

        public AndroidWhatsappMsgDB(string path, bool writable)
            : base(path, "messages", writable)
        {
        }

        /// <summary>The chats of chat_list, newest first (by their last message).</summary>
        public List<BaseWhatsappMsgThreadRecord> GetThreads()
        {
            List<BaseWhatsappMsgThreadRecord> list = new List<BaseWhatsappMsgThreadRecord>();
            if (!HasTable("chat_list"))
                return list;
            HashSet<string> cols = Columns("chat_list");
            string lastId = cols.Contains("message_table_id") ? "c.message_table_id" : "NULL";
            string sql = "SELECT c._id, c.key_remote_jid, " + (cols.Contains("subject") ? "c.subject" : "NULL") + ", "
                + "coalesce(" + lastId + ", (SELECT max(m._id) FROM messages m WHERE m.key_remote_jid = c.key_remote_jid)), "
                + "(SELECT max(m.timestamp) FROM messages m WHERE m.key_remote_jid = c.key_remote_jid), "
                + (cols.Contains("deleted") ? "c.deleted" : "NULL")
                + " FROM chat_list c ORDER BY 5 DESC, c._id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    BaseWhatsappMsgThreadRecord record = new BaseWhatsappMsgThreadRecord();
                    record.id = (int)Long(r, 0);
                    record.contactwhatsappid = Text(r, 1);
                    record.contactuid = NumberOf(record.contactwhatsappid);
                    record.chatName = Text(r, 2) ?? string.Empty;
                    record.lastmsgid = (int)Long(r, 3);
                    record.time = FromMilliseconds(Long(r, 4));
                    record.IsRecovered = Long(r, 5) != 0;
                    list.Add(record);
                }
            }
            foreach (BaseWhatsappMsgThreadRecord record in list)
            {
                if (IsGroup(record.contactwhatsappid))
                    record.numberInfos.Add(GroupMembers(record.contactwhatsappid));
                else
                    record.numberInfos.Add(record.contactuid);
                record.snippet = Snippet(record.lastmsgid);
            }
            return list;
        }

        string[] GroupMembers(string jid)
        {
            List<string> members = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("SELECT DISTINCT remote_resource FROM messages WHERE key_remote_jid = @jid AND key_from_me = 0 AND remote_resource IS NOT NULL AND remote_resource <> '' ORDER BY _id", Connection))
            {
                cmd.Parameters.AddWithValue("@jid", jid);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                        members.Add(NumberOf(Text(r, 0)));
                }
            }
            return members.ToArray();
        }

        string Snippet(int msgId)
        {
            using (SqliteCommand cmd = new SqliteCommand("SELECT coalesce(data, media_caption, media_name) FROM messages WHERE _id = @id", Connection))
            {
                cmd.Parameters.AddWithValue("@id", msgId);
                object value = cmd.ExecuteScalar();
                return value == null || value is DBNull ? null : Convert.ToString(value);
            }
        }

        /// <summary>The messages of a chat, oldest first.</summary>
        public List<BaseWhatsappMessageRecord> GetItems(IWhatsappThread thread)
        {
            HashSet<string> cols = Columns("messages");
            string sql = "SELECT _id, key_from_me, " + Col(cols, "key_id") + ", " + Col(cols, "status") + ", "
                + Col(cols, "data") + ", " + Col(cols, "timestamp") + ", " + Col(cols, "media_wa_type") + ", "
                + Col(cols, "media_caption") + ", " + Col(cols, "remote_resource") + ", "
                + Col(cols, "deleted")
                + " FROM messages WHERE key_remote_jid = @jid ORDER BY " + Col(cols, "timestamp") + ", _id";
            string chatNumber = NumberOf(thread.ChatIdentifier);
            List<BaseWhatsappMessageRecord> list = new List<BaseWhatsappMessageRecord>();
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            {
                cmd.Parameters.AddWithValue("@jid", thread.ChatIdentifier);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        BaseWhatsappMessageRecord record = new BaseWhatsappMessageRecord();
                        record.id = (int)Long(r, 0);
                        record.fromMe = Long(r, 1) != 0;
                        record.keyId = Text(r, 2);
                        record.status = (int)Long(r, 3);
                        record.time = FromMilliseconds(Long(r, 5));
                        int waType = (int)Long(r, 6);
                        // Status 6 marks a system notice (group changes, security code changes, ...).
                        record.msgType = record.status == 6 ? MsgType.System : MsgTypeOf(waType);
                        // A media message's text is its caption.
                        record.text = waType == 0 ? Text(r, 4) : Text(r, 7);
                        string sender = Text(r, 8);
                        if (record.fromMe)
                        {
                            record.number = string.Empty;
                            record.toNumber = chatNumber;
                        }
                        else
                        {
                            record.number = string.IsNullOrEmpty(sender) ? chatNumber : NumberOf(sender);
                            record.toNumber = string.Empty;
                        }
                        record.toName = string.Empty;
                        record.read = true;
                        record.IsRecovered = Long(r, 9) != 0;
                        list.Add(record);
                    }
                }
            }
            return list;
        }

        /// <summary>The media of a message: none for a text message, one attachment otherwise.</summary>
        public List<BaseWhatsappMsgAttachmentRecord> GetAttachments(IWhatsappMsgItem item)
        {
            List<BaseWhatsappMsgAttachmentRecord> list = new List<BaseWhatsappMsgAttachmentRecord>();
            HashSet<string> cols = Columns("messages");
            string sql = "SELECT _id, " + Col(cols, "media_wa_type") + ", " + Col(cols, "media_mime_type") + ", "
                + Col(cols, "media_name") + ", " + Col(cols, "media_size") + ", " + Col(cols, "media_duration") + ", "
                + Col(cols, "media_caption") + ", " + Col(cols, "latitude") + ", " + Col(cols, "longitude") + ", "
                + Col(cols, "timestamp") + ", " + Col(cols, "data") + ", " + Col(cols, "raw_data") + ", "
                + Col(cols, "deleted") + ", " + Col(cols, "status")
                + " FROM messages WHERE _id = @id";
            using (SqliteCommand cmd = new SqliteCommand(sql, Connection))
            {
                cmd.Parameters.AddWithValue("@id", item.Id);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        int waType = (int)Long(r, 1);
                        if (waType == 0 || Long(r, 13) == 6)
                            continue;
                        BaseWhatsappMsgAttachmentRecord record = new BaseWhatsappMsgAttachmentRecord();
                        record.id = (int)Long(r, 0);
                        record.mimeType = Text(r, 2) ?? string.Empty;
                        record.fileName = Text(r, 3) ?? string.Empty;
                        record.size = Long(r, 4);
                        record.duration = TimeSpan.FromSeconds(Long(r, 5));
                        record.caption = Text(r, 6);
                        record.latitude = Double(r, 7);
                        record.longitude = Double(r, 8);
                        record.time = FromMilliseconds(Long(r, 9));
                        record.IsRecovered = Long(r, 12) != 0;
                        if (waType == 4)
                        {
                            // A shared contact: the vCard is the message's data, and there is no file.
                            record.mimeType = "text/x-vcard";
                            record.mediaType = MediaType.ContactsTxt;
                            record.title = Text(r, 10) ?? record.fileName;
                        }
                        else
                        {
                            record.mediaType = MediaTypeOf(waType);
                            record.title = record.fileName;
                            string folder = FolderOf(waType);
                            if (folder != null && record.fileName.Length > 0)
                                record.path = MediaRoot + folder + "/" + record.fileName;
                        }
                        byte[] thumb = Blob(r, 11);
                        if (thumb != null && thumb.Length > 0)
                            record.previewPath = SavePreview(record.id, thumb);
                        list.Add(record);
                    }
                }
            }
            return list;
        }

        /// <summary>Writes the thumbnail the database keeps (raw_data) to a file of its own.</summary>
        string SavePreview(int id, byte[] thumb)
        {
            string dir = Path.Combine(Path.GetTempPath(), "WhatsappPreview");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, Path.GetFileNameWithoutExtension(path) + "_" + id + ".jpg");
            File.WriteAllBytes(file, thumb);
            return file;
        }

        static bool IsGroup(string jid)
        {
            return jid != null && jid.EndsWith("@g.us", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The number part of a jid (4915123456789@s.whatsapp.net gives 4915123456789).</summary>
        static string NumberOf(string jid)
        {
            if (string.IsNullOrEmpty(jid))
                return string.Empty;
            int at = jid.IndexOf('@');
            return at >= 0 ? jid.Substring(0, at) : jid;
        }

        /// <summary>media_wa_type: 0 text, 1 image, 2 audio, 3 video, 4 contact, 5 location, 9 document, 13 gif.</summary>
        static MsgType MsgTypeOf(int waType)
        {
            switch (waType)
            {
                case 0: return MsgType.Text;
                case 1: return MsgType.Image;
                case 2: return MsgType.Audio;
                case 3:
                case 13: return MsgType.Video;
                case 4: return MsgType.Contact;
                case 5: return MsgType.Location;
                default: return MsgType.File;
            }
        }

        static MediaType MediaTypeOf(int waType)
        {
            switch (waType)
            {
                case 1: return MediaType.Picture;
                case 2: return MediaType.AudioFile;
                case 3:
                case 13: return MediaType.Video;
                case 5: return MediaType.Unknown;
                default: return MediaType.File;
            }
        }

        static string FolderOf(int waType)
        {
            switch (waType)
            {
                case 1: return "WhatsApp Images";
                case 2: return "WhatsApp Audio";
                case 3: return "WhatsApp Video";
                case 9: return "WhatsApp Documents";
                case 13: return "WhatsApp Animated Gifs";
                case 20: return "WhatsApp Stickers";
                default: return null;
            }
        }
    }
}
