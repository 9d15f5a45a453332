// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    public enum CallType
    {
        Incoming,
        Outgoing,
        Missed,
        Voicemail,
        Rejected,
        Blocked
    }

    public enum MsgType
    {
        Text,
        Image,
        Audio,
        Video,
        Contact,
        Location,
        File,
        System
    }

    public enum MsgNoticeType
    {
        None
    }

    public enum SmsType
    {
        Inbox,
        Mms,
        Sent,
        Draft,
        Outbox,
        Failed,
        Queued
    }

    public enum SmsSendState
    {
        None,
        Queued,
        Sent,
        Failed
    }

    [Flags]
    public enum SmsCapacitabilities
    {
        Attachment = 0x1,
        MultipleSend = 0x2,
        SmsType = 0x4,
        ThreadSupport = 0x8
    }

    [Flags]
    public enum CallCapacitabilities
    {
        AddCall = 0x1,
        RemoveCall = 0x2
    }

    public partial class CallInEventArgs : EventArgs
    {
        public CallInEventArgs(string number)
        {
            Number = number;
        }

        public string Number { get; private set; }
    }

    public delegate void CallInEventHandler(object sender, CallInEventArgs e);

    public delegate void SmsNotificationEventHandler(object sender, EventArgs e);

    /// <summary>One number of a message thread or call, with the contact it belongs to.</summary>
    public partial interface IMsgNumber
    {
        string Number { get; }
        int ContactId { get; set; }
        string ContactName { get; set; }
        ZALRELIN.Device.Base.BaseThumbnailImage HeadImage { get; set; }
    }

    public partial interface IAttachment : IObjectIdKeyDataItem
    {
        string Title { get; }
        string FileName { get; }
        string MimeType { get; }
        MediaType MediaType { get; }
        string Path { get; }
        long Size { get; }
        DateTime AddedTime { get; }
        DateTime ModifiedTime { get; }
        Stream Open(FileStreamAccess mode, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
    }

    public partial interface IAttachment2 : IAttachment
    {
        IAttachmentData Data { get; }
        TimeSpan Duration { get; }
    }

    /// <summary>What a message's attachment carries besides its file.</summary>
    public partial interface IAttachmentData
    {
        string Caption { get; }
        double Latitude { get; }
        double Longitude { get; }
    }

    public partial interface IAttachmentList : IMobileList<IAttachment>
    {
        IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType);
        IAttachment Find(object id);
    }

    public partial interface ICallItem
    {
        int Id { get; }
        string Number { get; }
        string ContactName { get; }
        DateTime Time { get; }
        TimeSpan Duration { get; }
        CallType CallType { get; }
    }

    public partial interface ICallItemList : IMobileList<ICallItem>, IMobileListSync
    {
        ICallItem Find(int id);
        ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype);
    }

    public partial interface ICallManager
    {
        ICallItemList CallLog { get; }
        CallCapacitabilities Capacitabilities { get; }
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }

    public partial interface IMsgItem
    {
        string Number { get; }
        string Body { get; }
        DateTime Time { get; }
        IAttachmentList Attachments { get; }
    }

    public partial interface IMsgItem2 : IMsgItem
    {
        MsgType MsgType { get; }
        MsgNoticeType NoticeType { get; }
        string ToNumber { get; }
        string ToName { get; }
    }

    public partial interface IMsgItemList : IMobileReadSync, IEnumerable
    {
        int Count { get; }
        IMsgItem Add(string number, string body);
    }

    public partial interface IMsgResManager
    {
        IMsgThreadList Threads { get; }
        int MsgCount { get; }
    }

    public partial interface IMsgThread
    {
        int Id { get; }
        string[] Numbers { get; }
        DateTime Time { get; }
        IMsgItemList Items { get; }
    }

    public partial interface IMsgThreadList : IMobileListSync, IEnumerable
    {
        int Count { get; }
        IMsgThread Find(string[] numbers);
        IMsgThread Add(string[] numbers, DateTime lastTime);
    }

    public partial interface ISmsItem : IMsgItem
    {
        int Id { get; }
        string Subject { get; }
        SmsType SmsType { get; }
        SmsSendState SendState { get; }
        bool Read { get; }
        bool Locked { get; }
    }

    public partial interface ISmsItemList : IMsgItemList
    {
        ISmsItem Find(int id);
        ISmsItem Add(SmsType smsType, string number, string body);
    }

    public partial interface ISmsManager
    {
        ISmsThreadList Threads { get; }
        ISmsItemList AllSms { get; }
        int SMSCount { get; }
        SmsCapacitabilities Capacitabilities { get; }
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }

    public partial interface ISmsThread : IMsgThread
    {
        new ISmsItemList Items { get; }
    }

    public partial interface ISmsThreadList : IMsgThreadList
    {
        ISmsThread Find(int id);
        ISmsThread Add(int id, string[] numbers, DateTime lastTime);
        ISmsThread Add(int id);
    }

    public partial interface IWhatsappAttachment : IAttachment2
    {
        string PreviewPath { get; }
    }

    public partial interface IWhatsappAttachmentList : IAttachmentList
    {
    }

    public partial interface IWhatsappManager : IMsgResManager
    {
    }

    public partial interface IWhatsappMsgItem : IMsgItem2
    {
        int Id { get; }
        int ThreadId { get; }
    }

    public partial interface IWhatsappMsgItemList : IMsgItemList, IMobileList<IMsgItem>
    {
        new int Count { get; }
        IWhatsappMsgItem Find(int id);
    }

    public partial interface IWhatsappThread : IMsgThread
    {
        string ContactId { get; }
        string ContactName { get; }
        string ChatIdentifier { get; }
        int LastMsgId { get; }
    }

    public partial interface IWhatsappThreadList : IMsgThreadList, IMobileList<IMsgThread>
    {
        new int Count { get; }
        IWhatsappThread Find(int id);
    }
}
