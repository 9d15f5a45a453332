// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// Lists of message threads, messages and attachments: they hold their items and load through the
// derived class's hooks.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>Counts kept for a list until it changes.</summary>
    public partial class MsgStatItem
    {
        int count;

        public MsgStatItem()
        {
            IsDirtied = true;
        }

        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                IsDirtied = false;
            }
        }

        public bool IsDirtied { get; set; }
    }

    /// <summary>
    /// Threads of one message kind. Load runs OnWayLoad on a task (not started: the caller starts
    /// it or runs it inside its own task); a list already loaded completes at once.
    /// </summary>
    public abstract partial class BaseMsgThreadList<T, TI> : DataItemList<T, TI>, IEnumerable<IMsgThread>
        where T : class, TI, IMsgThread
    {
        protected SyncState syncState = SyncState.NotLoaded;
        readonly MsgStatItem statItem = new MsgStatItem();

        protected BaseMsgThreadList()
        {
            ItemChanged += delegate(object sender, DataItemChangeEventArgs e) { statItem.IsDirtied = true; };
        }

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public MsgStatItem StatItem { get { return statItem; } }

        public abstract MobileSyncMethods SupportSyncMethods { get; }
        public abstract MobileSyncSupports SyncSupports { get; }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return Load(MobileResLoadWay.Device, completed, userState);
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                if (syncState == SyncState.Complete)
                    return true;
                syncState = SyncState.Loading;
                bool ok = false;
                try
                {
                    ok = OnWayLoad(task, loadWay);
                }
                finally
                {
                    if (!ok)
                        syncState = SyncState.Failed;
                    else if (syncState == SyncState.Loading)
                        syncState = SyncState.Complete;
                }
                return ok;
            }, null, completed, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state) { return OnSave(task, state); }, userState, completed, userState);
        }

        protected virtual bool OnWayLoad(AsyncTask task, MobileResLoadWay loadWay)
        {
            return true;
        }

        protected virtual bool OnSave(AsyncTask task, object userState)
        {
            return true;
        }

        /// <summary>The first thread with the same numbers, or null.</summary>
        public T Find(string[] numbers)
        {
            foreach (TI item in this)
            {
                T thread = (T)item;
                if (StringUtils.StringArrayEquals(thread.Numbers, numbers))
                    return thread;
            }
            return null;
        }

        public bool Remove(IMsgThread item)
        {
            T thread = item as T;
            return thread != null && base.Remove(thread);
        }

        IEnumerator<IMsgThread> IEnumerable<IMsgThread>.GetEnumerator()
        {
            foreach (TI item in this)
                yield return (T)item;
        }
    }

    /// <summary>
    /// Messages of one thread. Load(SyncLoadKind.Cached) runs OnLoad only while the list is not
    /// complete; SyncLoadKind.Device always does.
    /// </summary>
    public abstract partial class BaseMsgItemList<T, TI> : DataItemList<T, TI>, IEnumerable<IMsgItem>
        where T : class, TI, IMsgItem
    {
        SyncState syncState = SyncState.NotLoaded;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public abstract MobileSyncMethods SupportSyncMethods { get; }
        public abstract MobileSyncSupports SyncSupports { get; }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return Load(SyncLoadKind.Device, completed, userState);
        }

        public IAsyncTask Load(SyncLoadKind kind)
        {
            return Load(kind, null, null);
        }

        public IAsyncTask Load(SyncLoadKind kind, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                if (kind == SyncLoadKind.Cached && syncState == SyncState.Complete)
                    return true;
                bool ok = OnLoad(task, state);
                syncState = ok ? SyncState.Complete : SyncState.Failed;
                return ok;
            }, userState, completed, userState);
        }

        protected abstract bool OnLoad(AsyncTask task, object userState);

        public bool Remove(IMsgItem item)
        {
            T msg = item as T;
            return msg != null && base.Remove(msg);
        }

        IEnumerator<IMsgItem> IEnumerable<IMsgItem>.GetEnumerator()
        {
            foreach (TI item in this)
                yield return (T)item;
        }
    }

    /// <summary>Attachments of one message, loaded through OnLoad like the message lists.</summary>
    public abstract partial class BaseAttachmentList<T, TI> : DataItemList<T, TI>, IEnumerable<IAttachment>
        where T : class, TI, IAttachment
    {
        SyncState syncState = SyncState.NotLoaded;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public abstract MobileSyncMethods SupportSyncMethods { get; }
        public abstract MobileSyncSupports SyncSupports { get; }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                bool ok = OnLoad(task, state);
                syncState = ok ? SyncState.Complete : SyncState.Failed;
                return ok;
            }, userState, completed, userState);
        }

        protected abstract bool OnLoad(AsyncTask task, object userState);

        /// <summary>The attachment with this id, or null.</summary>
        public T Find(object id)
        {
            foreach (TI item in this)
            {
                T attachment = (T)item;
                if (object.Equals(((IObjectIdKeyDataItem)attachment).Id, id))
                    return attachment;
            }
            return null;
        }

        public bool Remove(IAttachment item)
        {
            T attachment = item as T;
            return attachment != null && base.Remove(attachment);
        }

        IEnumerator<IAttachment> IEnumerable<IAttachment>.GetEnumerator()
        {
            foreach (TI item in this)
                yield return (T)item;
        }
    }
}
