/*
 * Builds an in-memory view of SMS and MMS threads read from a scanned Android message database,
 * and exposes it through the shared SMS manager interfaces. The manager owns one thread list and
 * one flat message list. Loading the thread list runs the device's phone-database task, then the
 * SMS scan task, and then parses the scanned database: first into threads, then, for each thread,
 * into items with their attachments. The manager's maxId counter is shared by every thread and
 * item created here. Parsed records push it above the highest id seen, and threads or items
 * created with no id take the next value from it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Base.SMS;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// Root object created for one device. It owns the thread list and the all-messages list, and
    /// reports both SMS capabilities and media capabilities.
    /// </summary>
    class SMSManager : ISmsManager, IMobileResManager, IMediaCapacitability
    {
        /// <summary>
        /// Source of the phone and scan database tasks, the scanned database path, contacts,
        /// statistics and screen size for everything below.
        /// </summary>
        private BrokenDevice device;
        /// <summary>
        /// Fixed capability flags returned by Capacitabilities; the thread list and item lists
        /// depend on thread support being reported here.
        /// </summary>
        const SmsCapacitabilities capacitities = SmsCapacitabilities.MultipleSend |
                                                SmsCapacitabilities.ThreadSupport |
                                                SmsCapacitabilities.Attachment |
                                                SmsCapacitabilities.SmsType;
        /// <summary>
        /// Both lists are assigned once in the constructor and passed this manager, so they can
        /// reach the device and the shared maxId.
        /// </summary>
        SmsThreadList threads = null;
        SmsItemList allSms = null;
        internal string saveSmsAppName;
        /// <summary>
        /// Shared id counter. Parsed threads and items raise it to their id plus 1000 when their id
        /// is larger. New threads with id 0 and new items pre-increment it. Example: a parsed id of
        /// 5 with maxId 0 gives maxId 1005, so the next new item gets 1006.
        /// </summary>
        internal int maxId = 0;

        public SMSManager(BrokenDevice device)
        {
            this.device = device;
            threads = new SmsThreadList(this);
            allSms = new SmsItemList(this);
        }

        #region ISmsManager Members
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Picks the work to do before a save from the purpose. Backup needs nothing and gets an
        /// already-successful task. Recover needs the threads loaded first. ClearAll forwards to
        /// ClearAll.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Backup:// Backup
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Recover:   // recover
                    // Threads that have already loaded successfully are not parsed again; the
                    // caller's handler still runs through a dummy task reporting success.
                    if (threads.SyncState != SyncState.Successfully)
                    {
                        return threads.Load(completed, userState);
                    }
                    else
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }

                case PurposeOfPrepareSave.ClearAll:   // clear
                    return ClearAll(completed, userState);

                default:
                    // Any purpose value not listed above is rejected here.
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            task = null;
            return null;
        }

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Counts messages from the thread list when it has loaded, otherwise from the flat list,
        /// otherwise returns 0. Example: two loaded threads with 3 and 4 items give 7, whatever the
        /// flat list holds.
        /// </summary>
        public int SMSCount
        {
            get
            {
                if (threads.SyncState == SyncState.Successfully)
                {
                    int count = 0;
                    foreach (SmsThread t in threads)
                    {
                        count += t.Items.Count;
                    }
                    return count;
                }

                if (allSms.SyncState == SyncState.Successfully)
                {
                    return allSms.Count;
                }
                return 0;
            }
        }

        public BrokenDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// The explicit interface form and the public typed property below return the same list
        /// instance.
        /// </summary>
        ISmsThreadList ISmsManager.Threads
        {
            get { return threads; }
        }

        public SmsThreadList Threads
        {
            get { return threads; }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get { return AllSms; }
        }

        public SmsItemList AllSms
        {
            get { return allSms; }
        }
        #endregion
        #region events
        public event SmsNotificationEventHandler SmsNotification;
        #endregion
        #region IDataCapacitability Members
        public SmsCapacitabilities Capacitabilities
        {
            get { return capacitities; }
        }
        #endregion
        #region IMediaCapacitability Members
        /// <summary>
        /// One static array shared by every manager instance; callers get that same array, not a
        /// copy made per call.
        /// </summary>
        static string[] supportFileExtensions = new string[] { "mp4", "3gp", "m4v" };
        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }

        /// <summary>
        /// Built anew on each read from the device's screen size, for MP4 output on Android.
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                return EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Mp4, MobilePlatformID.Android);
            }
        }

        /// <summary>
        /// Media flags are kept apart from the SMS flags above by implementing this property
        /// explicitly.
        /// </summary>
        MediaCapacitability IMediaCapacitability.Capacitabilities
        {
            get
            {
                return MediaCapacitability.VideoSupport |
                    MediaCapacitability.GpsSupport;
            }
        }
        #endregion
    }

    /// <summary>
    /// List of SMS Thread.
    /// </summary>
    class SmsThreadList : DataItemList<SmsThread, ISmsThread>, ISmsThreadList, IMobileListSync
    {
        /// <summary>
        /// Back-reference used to reach the device and the shared maxId; owner.Threads is this same
        /// list.
        /// </summary>
        SMSManager owner;
        /// <summary>
        /// Moves from NotLoaded to Syncing at the start of a load, to Successfully after parsing,
        /// and to Saving when Save is called.
        /// </summary>
        SyncState syncState = SyncState.NotLoaded;

        internal SmsThreadList(SMSManager owner)
            : base()
        {
            this.owner = owner;
        }

        #region IMobileListSync Members
        /// <summary>
        /// Wraps OnLoadThreads in an unnamed async task, so the caller's callback fires once the
        /// task ends.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return AsyncTask.NewTask(string.Empty, OnLoadThreads, callback, userState);
        }

        /// <summary>
        /// Returns true at once if already loaded. Otherwise it clears the list, runs the device's
        /// phone-database task and then the SMS scan task inside the given task, and parses the
        /// result. The return value reports the two tasks, not the parse.
        /// </summary>
        bool OnLoadThreads(AsyncTask task)
        {
            if (syncState == SyncState.Successfully)
            {
                return true;
            }

            bool result = false;
            // If either task fails, the method returns false and the state stays Syncing, so a
            // later Load runs the whole sequence again from an empty list.
            ListClear();
            syncState = SyncState.Syncing;

            // The phone-database task belongs to the device and is run only when it has not
            // already completed successfully, so repeated loads do not repeat it.
            GetPhoneDBTask phoneDBTask = owner.Device.LoadPhoneDBtask;
            if (!phoneDBTask.IsSuccessCompleted)
            {
                result = task.ExecuteTask(phoneDBTask);
            }
            else
            {
                result = true;
            }
            if (result)
            {
                // ParseDB then reads the database at the device's ScanSMSDBPath.
                result = task.ExecuteTask(owner.Device.GetScanDBTask(Interop.DBScanType.SMS));
                if (result)
                {
                    try
                    {
                        // Parse errors are only logged. The finally block still marks the list as
                        // loaded, so whatever was parsed is kept and later loads return early
                        // instead of retrying.
                        ParseDB(task);
                    }
                    catch (Exception e)
                    {
                        Common.Loger.Error("Broken sms :" + e.ToString());
                    }
                    finally
                    {
                        syncState = SyncState.Successfully;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only recovered records are searched for. This always returns false, so a caller sees a
        /// match only through existingThread being non-null, never through the return value.
        /// </summary>
        bool Find(BaseSmsThreadRecord record, out SmsThread existingThread)
        {
            existingThread = null;
            if (record.IsRecovered)
            {
                foreach (SmsThread thread in owner.Threads)
                {
                    if (thread.Id == record.id)
                    {
                        existingThread = thread;
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Duplicate check used while parsing items. Only recovered records are checked. They match
        /// an existing item with the same id, or with the same number, body and time. Non-recovered
        /// records never match and are always added.
        /// </summary>
        bool Find(AndroidSmsRecord msg, SmsThread thread)
        {
            if (msg.IsRecovered)
            {
                foreach (SmsItem item in thread.Items)
                {
                    if (item.Id == msg.id || (item.Number == msg.number && item.Body == msg.body && item.Time == msg.time))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Two passes over the database: first all threads, then, for each thread in the list, its
        /// messages. The using block disposes the database after both passes.
        /// </summary>
        void ParseDB(AsyncTask task)
        {
            owner.Threads.ListClear();

            using (AndroidSMSDB db = new AndroidSMSDB(owner.Device.ScanSMSDBPath, false))
            {
                // With no database the list stays empty. The states set in this method are
                // skipped, but OnLoadThreads still marks the list as loaded.
                if (db.Exists)
                {
                    try
                    {
                        foreach (BaseSmsThreadRecord node in db.GetThreads())
                        {
                            SmsThread thread = null;
                            // Find never returns true, so this branch always runs. Only a
                            // recovered thread whose id is already in the list comes back non-null
                            // and is skipped; every other record becomes a new thread.
                            if (!Find(node, out thread))
                            {
                                if (thread == null)
                                {
                                    thread = new SmsThread(owner, node);

                                    owner.Threads.ListAdd(thread);
                                    // Accepting changes right after adding records the parsed
                                    // thread as unchanged, not as a pending edit.
                                    thread.AcceptChanges();
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // A failure partway through reading threads keeps the threads added so
                        // far, and item reading still runs for them.
                        Common.Loger.Error("Broken sms ParseDB GetThreads:" + e.ToString());
                    }

                    foreach (SmsThread thread in owner.Threads)
                    {
                        // Each thread's items are rebuilt from scratch. An error on one thread is
                        // logged and does not stop the others.
                        thread.Items.ListClear();
                        try
                        {
                            foreach (AndroidSmsRecord msg in db.GetItems(thread))
                            {
                                // The item is built before the duplicate check, so a skipped
                                // record has still raised maxId and filled that item's
                                // attachments.
                                SmsItem item = new SmsItem(thread, msg);     
         
                                if (!Find(msg, thread))
                                {
                                    thread.Items.ListAdd(item);
                                    item.AcceptChanges();

                                    // FromNode has already filled the attachments, so they are
                                    // marked as loaded and need no separate fetch.
                                    item.Attachments.SyncState = SyncState.Successfully;
                                }
                            }
                        }
                        catch(Exception e)
                        {
                            Common.Loger.Error("Broken sms ParseDB GetItems:" + e.ToString());
                        }
                        // The item list is marked loaded even if reading its items threw, so a
                        // thread may hold only part of its messages.
                        thread.Items.SyncState = SyncState.Successfully;
                    }
                    owner.Threads.SyncState = SyncState.Successfully;
                }
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;

            return null;
        }

        /// <summary>
        /// Orders threads by time, then by id. A thread whose time is DateTime.MinValue first gets
        /// it filled in from its newest item, which changes the thread itself. Example: items at
        /// 10:00 and 11:00 set Time to 11:00. A thread with no items keeps MinValue.
        /// </summary>
        int TimeComparer(SmsThread a, SmsThread b)
        {
            if (a.Time == DateTime.MinValue && a.Items != null)
            {
                DateTime time = DateTime.MinValue;
                foreach (ISmsItem item in a.Items)
                {
                    if (item.Time > time)
                    {
                        time = item.Time;
                    }
                }
                a.Time = time;
            }

            if (b.Time == DateTime.MinValue && b.Items != null)
            {
                DateTime time = DateTime.MinValue;
                foreach (ISmsItem item in b.Items)
                {
                    if (item.Time > time)
                    {
                        time = item.Time;
                    }
                }
                b.Time = time;
            }

            int result = a.Time.CompareTo(b.Time);
            if (result == 0)
            {
                result = a.Id.CompareTo(b.Id);
            }
            return result;
        }

        void OnSaveSmsThread(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Successfully)
            {
                syncState = SyncState.Successfully;
            }
        }
        #endregion
        #region ISmsThreadList Members
        IMsgThread IMsgThreadList.Find(string[] numbers)
        {
            return Find(numbers);
        }

        public bool Remove(IMsgThread item)
        {
            return base.Remove((ISmsThread)item);
        }

        ISmsThread ISmsThreadList.Find(int id)
        {
            return Find(id);
        }
        /// <summary>
        /// Linear scan that returns the first thread with the given id, or null.
        /// </summary>
        public SmsThread Find(int id)
        {
            foreach (SmsThread t in this)
            {
                if (t.Id == id)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first thread whose number array matches, as judged by
        /// StringUtils.StringArrayEquals, or null.
        /// </summary>
        public ISmsThread Find(string[] numbers)
        {
            foreach (SmsThread t in this)
            {
                if (StringUtils.StringArrayEquals(t.Numbers, numbers))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the list back to NotLoaded, so a later Load or PrepareSave(Recover) parses again,
        /// which clears the list first.
        /// </summary>
        ISmsThread ISmsThreadList.Add(int id, string[] numbers, DateTime lastTime)
        {
            this.SyncState = SyncState.NotLoaded;
            SmsThread thread = new SmsThread(owner, id, numbers, lastTime);
            Add(thread);
            return thread;
        }

        /// <summary>
        /// Creates a thread with an empty number, contact 0, empty name and snippet, and the
        /// current time.
        /// </summary>
        ISmsThread ISmsThreadList.Add(int id)
        {
            return Add(id, string.Empty, 0, string.Empty, string.Empty, DateTime.Now);
        }

        /// <summary>
        /// Passing id 0 makes the thread draw the next value from the manager's maxId.
        /// </summary>
        public SmsThread Add(int id, string number, int contactId, string name, string content, DateTime time)
        {
            SmsThread thread = new SmsThread(owner, id, number, contactId, name, content, time);
            Add(thread);
            return thread;
        }

        public IMsgThread Add(string[] numbers, DateTime lastTime)
        {
            // Id 0 is passed on purpose so the constructor assigns the next maxId value.
            SmsThread t = new SmsThread(owner, 0, numbers, lastTime);
            Add(t);
            return t;
        }

        #endregion
        #region IMobileListSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.All; }
        }

        public SyncState SyncState
        {
            get
            {
                return syncState;
            }
            internal set
            {
                syncState = value;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Backup | MobileSyncSupports.Recover; }
        }

        /// <summary>
        /// Statistics load and state come from the device, not from this list.
        /// </summary>
        public IAsyncTask LoadStat(SyncCompletedHandler completed, object userState)
        {
            return owner.Device.Statistics.Load(completed, userState);
        }

        public SyncState StatState
        {
            get { return owner.Device.Statistics.SyncState; }
        }
        public IMsgThread this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }

    /// <summary>
    /// List of Sms
    /// </summary>
    class SmsItemList : DataItemList<SmsItem, ISmsItem>, ISmsItemList, IMobileReadSync
    {
        /// <summary>
        /// Set only for a list that belongs to a thread. The manager's flat list is built with the
        /// other constructor, so this stays null there and isLoadAll is true.
        /// </summary>
        SmsThread thread;
        SyncState syncState = SyncState.NotLoaded;
        SMSManager smsManager = null;
        bool isLoadAll = false;

        internal SmsItemList(SMSManager smsManager)
        {
            this.smsManager = smsManager;
            isLoadAll = true;
        }

        internal SmsItemList(SmsThread thread)
        {
            this.thread = thread;
        }
        #region IMobileReadSync Members
        /// <summary>
        /// Only marks the list as syncing; no task is returned.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            syncState = SyncState.Syncing;
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Sorts the items in place by time, then id, after marking the list as saving.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            syncState = SyncState.Saving;

            ListSort(TimeComparer);
            return null;
        }

        /// <summary>
        /// Equal times fall back to id order. Example: two items at the same minute with ids 3 and
        /// 7 sort as 3, then 7.
        /// </summary>
        int TimeComparer(SmsItem a, SmsItem b)
        {
            int result = a.Time.CompareTo(b.Time);
            if (result == 0)
            {
                result = a.Id.CompareTo(b.Id);
            }
            return result;
        }

        /// <summary>
        /// After a successful save, copies the item count to the thread. A thread with id 0 also
        /// takes its snippet and time from the last item. The thread is opened for editing and
        /// committed only if it was Original, so edits already open on it are left pending.
        /// </summary>
        void OnSaveSms(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Successfully)
            {
                bool beginEditThread = thread.ItemState == DataItemState.Original;
                if (beginEditThread)
                {
                    thread.BeginEdit();
                }
                thread.MessageCount = Count;
                if(thread.Id == 0 && Count > 0)
                {
                    IMsgItem item = this[Count - 1];
                    thread.Snippet = item.Body;
                    thread.Time = item.Time;
                }
                if(beginEditThread)
                {
                    thread.EndEdit();
                    thread.AcceptChanges();
                }

                syncState = SyncState.Successfully;
            }
        }
        #endregion
        #region ISmsItemList Members
        ISmsItem ISmsItemList.Find(int id)
        {
            return Find(id);
        }
        public SmsItem Find(int id)
        {
            foreach (SmsItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// New items are queued and stamped with the current time. The form without a type adds to
        /// the inbox.
        /// </summary>
        public SmsItem Add(SmsType smsType, string number, string body)
        {
            SmsItem item = new SmsItem(thread);
            item.SmsType = smsType;
            item.Number = number;
            item.Body = body;
            item.Time = DateTime.Now;
            item.SendState = SmsSendState.Queued;
            Add(item);
            return item;
        }
        IMsgItem IMsgItemList.Add(string number, string body)
        {
            return Add(SmsType.Inbox, number, body);
        }
        ISmsItem ISmsItemList.Add(SmsType smsType, string number, string body)
        {
            return Add(smsType, number, body);
        }

        /// <summary>
        /// Counts items whose Read flag is false; an empty list gives 0.
        /// </summary>
        public int UnreadCount
        {
            get
            {
                int count = 0;
                foreach (SmsItem item in this)
                {
                    if (!item.Read)
                    {
                        count += 1;
                    }
                }
                return count;
            }
        }

        #endregion
        #region IMobileReadSync Members
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.All; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Backup | MobileSyncSupports.Recover; }
        }
        #endregion
        #region IMsgItemList Members

        public bool Remove(IMsgItem item)
        {
            return base.Remove((ISmsItem)item);
        }

        public IMsgItem this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }

    /// <summary>
    /// Sms item.
    /// </summary>
    class SmsItem : DataItem<SmsItem.SmsRecord>, ISmsItem
    {
        /// <summary>
        /// Plain field record that backs every SmsItem property; the fields are filled from a
        /// parsed node or set through the properties.
        /// </summary>
        public class SmsRecord : DataRecord
        {
            public int id;
            public string subject;
            public string content;
            public string number;
            public SmsType smstype;
            public DateTime time;
            public SmsSendState sendstate;
            public string contactid;
            public int threadid;
            public bool locked;
            public bool read;
            public SmsRecord()
            {                
            }

            /// <summary>
            /// Copies a parsed database node into this record. It takes the subject from the PDU
            /// when one is present. Any parts turn the message into an MMS, with content rebuilt
            /// from the parts and attachments added to the given item.
            /// </summary>
            public void FromNode(AndroidSmsRecord node, SmsItem smsItem)
            {
                id = node.id;
                IsRecovered = node.IsRecovered;
                this.content = node.body;
                this.subject = node.pdu == null ? node.subject : node.pdu.sub;
                this.number = node.number;
                this.smstype = node.smstype;
                this.time = node.time;
                this.sendstate = node.sendstate;
                this.threadid = node.thread_id;
                this.locked = node.locked;
                this.read = node.read;

                // When there are parts, the body copied above is replaced with text built from the
                // parts.
                if (node.parts != null && node.parts.Length > 0)
                {
                    this.smstype = SmsType.Mms;

                    StringBuilder sb = new StringBuilder();
                    foreach (AndroidSmsRecord.parttable part in node.parts)
                    {
                        // SMIL layout parts produce neither an attachment nor any content
                        // character.
                        if (string.Equals(part.ct, "application/smil", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        Attachment attachment = new Attachment(smsItem, part);
                        // Only a message with exactly one part takes its size from the PDU; with
                        // more parts, the message size cannot be split among them.
                        if (node.pdu != null && node.parts.Length == 1)
                        {
                            attachment.Size = node.pdu.m_size;
                        }
                        // Non-empty text parts add their text, and every other part adds one
                        // marker character. Example: parts SMIL, text "Hi" and an image give
                        // content "Hi" plus one marker, with two attachments.
                        if (part.ct == "text/plain" && !string.IsNullOrEmpty(part.text))
                        {
                            sb.Append(part.text);
                        }
                        else
                        {
                            sb.Append("\xfffc");
                        }
                        // Writes to the item's attachments field directly, so the item must create
                        // that list before calling FromNode.
                        smsItem.attachments.ListAdd(attachment);
                        attachment.AcceptChanges();
                    }
                    this.content = sb.ToString();
                }
            }
        }

        SmsThread thread;
        AttachmentList attachments = null;
        IAsyncTask saveTask;

        /// <summary>
        /// A new item takes the next maxId value and its thread's current id. Its attachment list
        /// is created on first access.
        /// </summary>
        internal SmsItem(SmsThread thread)
        {
            this.thread = thread;
            Record.id = ++thread.Owner.maxId;
            Record.threadid = thread.Id;
        }

        internal SmsItem(SmsThread thread, AndroidSmsRecord node)
        {
            this.thread = thread;
            // Must run before FromNode, which adds attachments to this field and does not go
            // through the lazy property.
            attachments = new AttachmentList(this);
            Record.FromNode(node, this);

            // Keeps later new ids clear of parsed ones. Example: node id 40 with maxId 10 sets
            // maxId to 1040.
            if (node.id > thread.Owner.maxId)
            {
                thread.Owner.maxId = node.id + 1000;
            }
        }

        internal SmsItem(SmsThread thread, string toNumber, string content, SmsType smsType)
            : this(thread)
        {
            Record.number = toNumber;
            Record.content = content;
            Record.smstype = smsType;
        }

        #region ISmsItem Members

        /// <summary>
        /// Copies the message fields from any ISmsItem. The id, thread, contact id and attachments
        /// are not copied. A source of another type is ignored.
        /// </summary>
        public void Assign(object source)
        {
            ISmsItem item = source as ISmsItem;
            if (item != null)
            {
                this.Number = item.Number;
                this.SmsType = item.SmsType;
                this.Subject = item.Subject;
                this.Body = item.Body;
                this.Time = item.Time;
                this.Read = item.Read;
                this.Locked = item.Locked;
                this.SendState = item.SendState;                
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Waits for the thread's save first, then for this item's. Returns true when this item has
        /// no save task, or else the result of that task's WaitDone.
        /// </summary>
        internal bool WaitSaveDone()
        {
            if (thread != null)
            {
                thread.WaitSaveDone();
            }
            return saveTask == null || saveTask.WaitDone();
        }

        /// <summary>
        /// Changes the id only when oldId is this item's current id and differs from newId. The
        /// edit cycle and AcceptChanges commit the new id as unchanged.
        /// </summary>
        public void RemapId(int oldId, int newId)
        {
            if (newId != oldId && oldId == this.Id)
            {
                BeginEdit();
                this.Id = newId;
                EndEdit();
                AcceptChanges();
            }
        }
        #endregion

        #region IMsgItem Members

        public SmsThread Thread
        {
            get { return thread; }
        }

        public int Id
        {
            get { return Record.id; }
            internal set { Record.id = value; }
        }

        public string Number
        {
            get { return Record.number; }
            set { Record.number = value; }
        }

        public string Subject
        {
            get { return Record.subject; }
            set { Record.subject = value; }
        }

        public string Body
        {
            get { return Record.content; }
            set { Record.content = value; }
        }

        public SmsType SmsType
        {
            get { return Record.smstype; }
            set { Record.smstype = value; }
        }

        public DateTime Time
        {
            get { return Record.time; }
            set { Record.time = value; }
        }

        public SmsSendState SendState
        {
            get { return Record.sendstate; }
            set { Record.sendstate = value; }
        }

        /// <summary>
        /// Cache for ContactName. It stays null when no contact is found, so the lookup is repeated
        /// on the next read.
        /// </summary>
        string contactName = null;
        public string ContactId
        {
            get { return Record.contactid; }
            set { Record.contactid = value; }
        }

        /// <summary>
        /// On first read, looks up the device's contacts by this item's number and caches the full
        /// name.
        /// </summary>
        public string ContactName
        {
            get
            {
                if (contactName == null && thread != null)
                {
                    IContact contact = thread.Owner.Device.ContactManager.Contacts.FindByNumber(Number);
                    if (contact != null)
                    {
                        contactName = contact.FullName;
                    }
                }
                return contactName;
            }
        }

        /// <summary>
        /// Reads the live thread and not the stored threadid. It gives 0 when there is no thread or
        /// the thread does not exist as an item.
        /// </summary>
        public int ThreadId
        {
            get 
            {
                if (thread != null && thread.ItemExists)
                {
                    return thread.Id;
                }
                return 0;
            }
        }

        public bool Locked
        {
            get { return Record.locked; }
            set { Record.locked = value; }
        }

        public bool Read
        {
            get { return Record.read; }
            set { Record.read = value; }
        }

        /// <summary>
        /// Created lazily for items made with the thread-only constructor; the parsing constructor
        /// creates it up front.
        /// </summary>
        public AttachmentList Attachments
        {
            get
            {
                if (attachments == null)
                {
                    attachments = new AttachmentList(this);
                }
                return attachments;
            }
        }
        IAttachmentList IMsgItem.Attachments
        {
            get { return Attachments; }
        }
        #endregion
    }

    class SmsThread : BaseSmsThread<SmsThread.ThreadRecord>, ISmsThread
    {
        #region ThreadRecord
        public class ThreadRecord : BaseSmsThreadRecord
        {
            public ThreadRecord()
            {
            }

            /// <summary>
            /// Copies every field of a parsed thread record, including its recovered flag, which
            /// the duplicate check during parsing relies on.
            /// </summary>
            public void FromNode(BaseSmsThreadRecord node)
            {
                this.id = node.id;
                this.IsRecovered = node.IsRecovered;
                this.msgcount = node.msgcount;
                this.unreadcount = node.unreadcount;
                this.snippet = node.snippet;
                this.read = node.read;
                this.numberInfos = node.numberInfos;
                this.time = node.time;
            }
        }
        #endregion

        SMSManager owner;
        SmsItemList items;
        /// <summary>
        /// True only when the eight-argument constructor is called with true; the other
        /// constructors leave it false.
        /// </summary>
        bool isAllThread = false;
        IAsyncTask saveTask;

        /// <summary>
        /// An id of 0 draws the next maxId value. The numbers are added as the thread's number
        /// entries and lastTime becomes the thread time.
        /// </summary>
        internal SmsThread(SMSManager owner, int id, string[] numbers, DateTime lastTime)
            : base()
        {
            this.owner = owner;
            items = new SmsItemList(this);
            if (id == 0)
            {
                id = ++this.owner.maxId;
            }
            this.Record.id = id;
            this.Record.numberInfos.Add(numbers);
            Record.time = lastTime;
        }

        internal SmsThread(SMSManager owner, BaseSmsThreadRecord node)
        {
            this.owner = owner;
            items = new SmsItemList(this);
            Record.FromNode(node);

            // Same rule as for parsed items: a larger parsed id moves maxId to that id plus 1000.
            if (node.id > owner.maxId)
            {
                owner.maxId = node.id + 1000;
            }
        }

        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time)
            : this(owner, id, number, contactId, name, content, time, false)
        {
        }
        internal SmsThread(SMSManager owner, int id, string number, int contactId, string name, string content, DateTime time, bool isAllThread)
            : base()
        {
            this.owner = owner;
            this.isAllThread = isAllThread;
            items = new SmsItemList(this);
            if (id == 0)
            {
                id = ++this.owner.maxId;
            }
            Record.id = id;
            Record.snippet = content;
            Record.time = time;
            Record.numberInfos.Add(number);
        }

        /// <summary>
        /// After the base lookup, overwrites the number's contact name with the full name of a
        /// device contact matching the number; when none matches, the base result stays.
        /// </summary>
        protected override void OnLoadName(IMsgNumber number)
        {
            base.OnLoadName(number);
            IContact contact = owner.Device.ContactManager.Contacts.FindByNumber(number.Number);
            if (contact != null)
            {
                number.ContactName = contact.FullName;
            }
        }
        // Send a SMS to the special number.
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            throw new NotSupportedException();
        }
        #region IMobileListSync Members
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return null;
        }
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
        /// <summary>
        /// Same rule as the item version: the id changes only if oldId is current and differs from
        /// newId, and the change is committed at once.
        /// </summary>
        public void RemapId(int oldId, int newId)
        {
            if (newId != oldId && oldId == this.Id)
            {
                BeginEdit();
                this.Id = newId;
                EndEdit();
                AcceptChanges();
            }
        }

        /// <summary>
        /// True when no save task is set; otherwise returns the task's WaitDone result.
        /// </summary>
        internal bool WaitSaveDone()
        {
            return saveTask == null || saveTask.WaitDone();
        }
        #endregion

        internal SMSManager Owner
        {
            get { return owner; }
        }

        public SmsItemList Items
        {
            get { return items; }
        }
        ISmsItemList ISmsThread.Items
        {
            get { return items; }
        }
        IMsgItemList IMsgThread.Items
        {
            get { return items; }
        }

        public bool IsAllThread
        {
            get { return isAllThread; }
        }
    }
}
