// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// Message, call and attachment base classes: records, items and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device.Base
{
    /// <summary>A contact picture kept as the encoded image bytes.</summary>
    public partial class BaseThumbnailImage
    {
        public BaseThumbnailImage(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }

        public Image GetImage()
        {
            return Image.FromStream(new MemoryStream(Data));
        }
    }

    public partial class MsgNumber : IMsgNumber
    {
        public MsgNumber(string number)
        {
            Number = number;
        }

        public string Number { get; private set; }
        public int ContactId { get; set; }
        public string ContactName { get; set; }
        public BaseThumbnailImage HeadImage { get; set; }
    }

    /// <summary>The numbers of a thread, in the order they were added; empty ones are skipped.</summary>
    public partial class MsgNumberList : List<MsgNumber>
    {
        public void Add(string number)
        {
            if (!string.IsNullOrEmpty(number))
                Add(new MsgNumber(number));
        }

        public void Add(string[] numbers)
        {
            if (numbers == null)
                return;
            foreach (string number in numbers)
                Add(number);
        }

        public string[] Numbers
        {
            get { return ConvertAll(delegate(MsgNumber n) { return n.Number; }).ToArray(); }
        }
    }

    #region records

    public partial class BaseCalllogRecord : DataRecord
    {
        public int id;
        public string number;
        public string contactName;
        public int contactid;
        public DateTime time;
        public TimeSpan duration;
        public CallType calltype;
        /// <summary>The phone's own call type code (calls.type).</summary>
        public int extcalltype;
        public string location;
        public bool read;
    }

    public partial class BaseMsgThreadRecord : DataRecord
    {
        public int id;
        public DateTime time;
        public string snippet;
        public MsgNumberList numberInfos = new MsgNumberList();
    }

    public partial class BaseWhatsappMsgThreadRecord : BaseMsgThreadRecord
    {
        /// <summary>The chat partner's number (the jid without its server part).</summary>
        public string contactuid;
        /// <summary>The group's subject; empty for a chat with one person.</summary>
        public string chatName;
        public int lastmsgid;
        /// <summary>The chat's jid, e.g. 4915123456789@s.whatsapp.net.</summary>
        public string contactwhatsappid;
    }

    public partial class BaseMsgItemRecord : DataRecord
    {
        public int id;
        public string number;
        public string text;
        public DateTime time;
        public MsgType msgType;
        public MsgNoticeType noticeType;
        public string toNumber;
        public string toName;
        public bool read;
    }

    public partial class BaseWhatsappMessageRecord : BaseMsgItemRecord
    {
        public int threadId;
        public string keyId;
        public bool fromMe;
        public int status;
    }

    public partial class BaseWhatsappMsgAttachmentRecord : DataRecord
    {
        public int id;
        public string title = string.Empty;
        public string fileName = string.Empty;
        public string mimeType = string.Empty;
        public MediaType mediaType;
        /// <summary>The file on the phone.</summary>
        public string path = string.Empty;
        /// <summary>A local file holding the thumbnail the database keeps, or empty.</summary>
        public string previewPath = string.Empty;
        public long size;
        public TimeSpan duration;
        public DateTime time;
        public string caption;
        public double latitude;
        public double longitude;

        public void From(string title, string fileName, string mimeType, MediaType mediaType)
        {
            this.title = title;
            this.fileName = fileName;
            this.mimeType = mimeType;
            this.mediaType = mediaType;
        }
    }

    #endregion

    #region calls

    /// <summary>A call log entry. The contact name is looked up through OnLoadName until one is found.</summary>
    public abstract partial class BaseCalllog<T> : DataItem<T> where T : BaseCalllogRecord, new()
    {
        BaseThumbnailImage headImage;

        protected BaseCalllog()
        {
        }

        protected BaseCalllog(T record)
            : base(record)
        {
        }

        public abstract IAsyncTask Save(SyncItemCompletedHandler completed, object userState);

        /// <summary>Fills the number's contact; the base keeps what the record already holds.</summary>
        protected virtual void OnLoadName(IMsgNumber number)
        {
        }

        void LoadName()
        {
            if (!string.IsNullOrEmpty(Record.contactName) || string.IsNullOrEmpty(Record.number))
                return;
            MsgNumber number = new MsgNumber(Record.number);
            number.ContactId = Record.contactid;
            number.HeadImage = headImage;
            OnLoadName(number);
            Record.contactName = number.ContactName;
            Record.contactid = number.ContactId;
            headImage = number.HeadImage;
        }

        public int Id { get { return Record.id; } }
        public string Number { get { return Record.number; } }
        public DateTime Time { get { return Record.time; } }
        public TimeSpan Duration { get { return Record.duration; } }
        public CallType CallType { get { return Record.calltype; } }
        public int ExtCallType { get { return Record.extcalltype; } }
        public string Location { get { return Record.location; } }
        public bool Read { get { return Record.read; } }
        public string ContactName
        {
            get
            {
                LoadName();
                return Record.contactName;
            }
        }

        public int ContactId
        {
            get
            {
                LoadName();
                return Record.contactid;
            }
        }

        public BaseThumbnailImage HeadImage
        {
            get
            {
                LoadName();
                return headImage;
            }
        }
    }

    #endregion

    #region threads and messages

    public abstract partial class BaseMsgThread<T> : DataItem<T> where T : BaseMsgThreadRecord, new()
    {
        protected BaseMsgThread()
        {
        }

        protected BaseMsgThread(T record)
            : base(record)
        {
        }

        public string[] Numbers { get { return Record.numberInfos.Numbers; } }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public string Snippet
        {
            get { return Record.snippet; }
            set { Record.snippet = value; }
        }

        /// <summary>False once the thread has been deleted.</summary>
        public bool ItemExists { get { return ItemState != DataItemState.Deleted; } }
    }

    public abstract partial class BaseMsgItem<T> : DataItem<T> where T : BaseMsgItemRecord, new()
    {
        protected BaseMsgItem()
        {
        }

        protected BaseMsgItem(T record)
            : base(record)
        {
        }

        /// <summary>Copies number, body and time from another message.</summary>
        public virtual void Assign(object source)
        {
            IMsgItem item = source as IMsgItem;
            if (item != null)
            {
                Record.number = item.Number;
                Record.text = item.Body;
                Record.time = item.Time;
            }
        }

        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        public string Body
        {
            get { return Record.text; }
            set { Record.text = value; }
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        public MsgType MsgType
        {
            get { return Record.msgType; }
            set { Record.msgType = value; }
        }

        public MsgNoticeType NoticeType
        {
            get { return Record.noticeType; }
            set { Record.noticeType = value; }
        }

        public string ToNumber
        {
            get { return Record.toNumber; }
            set { Record.toNumber = value; }
        }

        public string ToName
        {
            get { return Record.toName; }
            set { Record.toName = value; }
        }

    }

    #endregion

    #region attachments

    public partial class AttachmentData : IAttachmentData
    {
        public AttachmentData(string caption, double latitude, double longitude)
        {
            Caption = caption;
            Latitude = latitude;
            Longitude = longitude;
        }

        public string Caption { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public abstract partial class BaseAttachment<T> : DataItem<T> where T : BaseWhatsappMsgAttachmentRecord, new()
    {
        protected BaseAttachment()
        {
        }

        protected BaseAttachment(T record)
            : base(record)
        {
        }

        public StoreMedium StoreMedium { get; set; }

        public string Title { get { return Record.title; } }
        public string FileName { get { return Record.fileName; } }
        public string MimeType { get { return Record.mimeType; } }
        public MediaType MediaType { get { return Record.mediaType; } }
        public string Path { get { return Record.path; } }
        public long Size { get { return Record.size; } }
        public TimeSpan Duration { get { return Record.duration; } }
        public DateTime AddedTime { get { return Record.time; } }
        public DateTime ModifiedTime { get { return Record.time; } }
        public IAttachmentData Data
        {
            get { return new AttachmentData(Record.caption, Record.latitude, Record.longitude); }
        }
    }

    #endregion
}
