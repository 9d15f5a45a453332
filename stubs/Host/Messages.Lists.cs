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
    /// What the thread, message and attachment lists share: the sync state, the sync abilities
    /// their owners give, Remove of an item of the shared interface TE, and enumeration as TE.
    /// </summary>
    public abstract partial class BaseMsgList<T, TI, TE> : DataItemList<T, TI>, IEnumerable<TE>
        where T : class, TI, TE
    {
        protected SyncState syncState = SyncState.NotLoaded;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }

        public abstract MobileSyncMethods SupportSyncMethods { get; }
        public abstract MobileSyncSupports SyncSupports { get; }

        public bool Remove(TE item)
        {
            T found = item as T;
            return found != null && base.Remove(found);
        }

        IEnumerator<TE> IEnumerable<TE>.GetEnumerator()
        {
            foreach (TI item in this)
                yield return (T)item;
        }
    }

    /// <summary>
    /// Threads of one message kind. Load runs OnWayLoad on a task (not started: the caller starts
    /// it or runs it inside its own task); a list already loaded completes at once.
    /// </summary>
    public abstract partial class BaseMsgThreadList<T, TI> : BaseMsgList<T, TI, IMsgThread>
        where T : class, TI, IMsgThread
    {
        readonly MsgStatItem statItem = new MsgStatItem();

        protected BaseMsgThreadList()
        {
            ItemChanged += delegate(object sender, DataItemChangeEventArgs e) { statItem.IsDirtied = true; };
        }

        public MsgStatItem StatItem { get { return statItem; } }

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
    }

    /// <summary>
    /// Messages of one thread. Load(SyncLoadKind.Cached) runs OnLoad only while the list is not
    /// complete; SyncLoadKind.Device always does.
    /// </summary>
    public abstract partial class BaseMsgItemList<T, TI> : BaseMsgList<T, TI, IMsgItem>
        where T : class, TI, IMsgItem
    {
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
    }

    /// <summary>Attachments of one message, loaded through OnLoad like the message lists.</summary>
    public abstract partial class BaseAttachmentList<T, TI> : BaseMsgList<T, TI, IAttachment>
        where T : class, TI, IAttachment
    {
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
    }
}
