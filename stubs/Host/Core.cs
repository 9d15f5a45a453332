// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// Tasks, data items and lists, sync contracts and the device-level interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace ZALRELIN.Device
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);
    public delegate void SyncPageReadHandler(object sender, SyncCompletedEventArgs e);
    public delegate bool AsyncTaskFunc(AsyncTask task);
    public delegate bool AsyncTaskFunc<T1, T2>(AsyncTask task, T1 arg1, T2 arg2);
    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object workUserState);
    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);
    public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);

    public partial class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(SyncResult result, Exception error, object userState)
        {
            Result = result;
            Error = error;
            UserState = userState;
        }

        public SyncResult Result { get; private set; }
        public Exception Error { get; private set; }
        public object UserState { get; private set; }
        public bool IsSuccessCompleted { get { return Result == SyncResult.Success; } }
    }

    public partial class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        public SyncItemCompletedEventArgs(object item, SyncResult result, Exception error, object userState)
            : base(result, error, userState)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    public partial interface IAsyncTask
    {
        IAsyncTask Start();
        bool WaitDone();
        bool IsSuccessCompleted { get; }
        object Result { get; }
    }

    public partial interface IAsyncTaskExecution
    {
        bool ExecuteTask(IAsyncTask task);
    }

    /// <summary>
    /// Runs its work on a thread of its own, then reports to the completed handler. ExecuteTask
    /// runs a child task's work on the calling thread.
    /// </summary>
    public partial class AsyncTask : IAsyncTask, IAsyncTaskExecution
    {
        readonly AsyncTaskWorkCallback work;
        readonly object workUserState;
        readonly SyncCompletedHandler completed;
        readonly object userState;
        readonly ManualResetEvent done = new ManualResetEvent(false);
        volatile bool isCompleted;
        volatile bool isSuccess;
        bool started;

        public AsyncTask()
        {
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
        {
            this.completed = completed;
            this.userState = userState;
        }

        public AsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
            : this(completed, userState)
        {
            this.work = work;
            this.workUserState = workUserState;
        }

        public static AsyncTask NewTask(string name, AsyncTaskFunc func, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state) { return func(task); }, null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> func, T1 arg1, T2 arg2, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state) { return func(task, arg1, arg2); }, null, completed, userState);
        }

        protected virtual bool OnWork(object workUserState)
        {
            return work != null && work(this, workUserState);
        }

        /// <summary>Starts the work once; a started task is returned as it is.</summary>
        public IAsyncTask Start()
        {
            lock (done)
            {
                if (started)
                    return this;
                started = true;
            }
            Thread thread = new Thread(delegate() { Run(); });
            thread.IsBackground = true;
            thread.Start();
            return this;
        }

        bool Run()
        {
            bool ok = false;
            Exception error = null;
            try
            {
                ok = OnWork(workUserState);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            isSuccess = ok;
            isCompleted = true;
            try
            {
                OnCompleted(new SyncCompletedEventArgs(ok ? SyncResult.Success : SyncResult.Failed, error, userState));
            }
            finally
            {
                done.Set();
            }
            return ok;
        }

        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            if (completed != null)
                completed(this, e);
        }

        public bool ExecuteTask(IAsyncTask task)
        {
            AsyncTask child = task as AsyncTask;
            if (child == null)
                return task.Start().WaitDone();
            child.done.Reset();
            return child.Run();
        }

        public bool WaitDone()
        {
            done.WaitOne();
            return isSuccess;
        }

        /// <summary>Releases WaitDone before the work returns.</summary>
        public void FireCompleted()
        {
            done.Set();
        }

        public void Complete()
        {
            done.Set();
        }

        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public object Result { get; set; }
        public bool IsSuccessCompleted { get { return isCompleted && isSuccess; } }
    }

    /// <summary>
    /// Runs the tasks added to it one after another on its own task; it succeeds when all of them
    /// do. Null tasks (nothing to do) are skipped.
    /// </summary>
    public partial class MultiAsyncTask : AsyncTask
    {
        readonly List<IAsyncTask> tasks = new List<IAsyncTask>();

        public MultiAsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        public void Add(IAsyncTask task)
        {
            if (task != null)
                tasks.Add(task);
        }

        protected override bool OnWork(object workUserState)
        {
            bool ok = true;
            foreach (IAsyncTask task in tasks)
                ok &= ExecuteTask(task);
            return ok;
        }
    }

    /// <summary>A task that is already done with the given outcome.</summary>
    public partial class DummyAsyncTask : AsyncTask
    {
        readonly bool result;

        public DummyAsyncTask(bool result, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.result = result;
            Start().WaitDone();
        }

        protected override bool OnWork(object workUserState)
        {
            return result;
        }
    }

    /// <summary>A task that also reports its item to an item handler.</summary>
    public partial class SyncItemAsyncTask : AsyncTask
    {
        readonly SyncItemCompletedHandler itemCompleted;
        readonly object item;

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState,
            SyncItemCompletedHandler itemCompleted, object item)
            : base(work, workUserState, completed, userState)
        {
            this.itemCompleted = itemCompleted;
            this.item = item;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            if (itemCompleted != null)
                itemCompleted(this, new SyncItemCompletedEventArgs(item, e.Result, e.Error, e.UserState));
        }
    }

    public partial class DataRecord : ICloneable
    {
        public bool IsRecovered { get; set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public partial interface IDataItem
    {
        DataItemState ItemState { get; }
        void AcceptChanges();
    }

    public partial interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }

    public partial interface IIntIdKeyDataItem
    {
        int Id { get; }
    }

    public partial interface ILongIdKeyDataItem
    {
        long Id { get; }
    }

    public partial interface IRecoveryDataItem
    {
        bool IsRecovered { get; }
    }

    public partial interface IMobileAssignable
    {
    }

    public partial interface IMobileItemSync
    {
    }

    /// <summary>An item that holds its data in a record and keeps its change state.</summary>
    public partial class DataItem<TRecord> : IDataItem where TRecord : DataRecord, new()
    {
        DataItemState itemState = DataItemState.Added;
        int editLevel;

        public DataItem()
        {
            Record = new TRecord();
        }

        public DataItem(TRecord record)
        {
            Record = record;
        }

        public TRecord Record { get; set; }

        public DataItemState ItemState
        {
            get { return itemState; }
            protected set { itemState = value; }
        }

        public bool IsRecovered
        {
            get { return Record.IsRecovered; }
        }

        public event DataItemChangeEventHandler ItemChanged;

        public virtual void AcceptChanges()
        {
            itemState = itemState == DataItemState.Deleted ? DataItemState.Deleted : DataItemState.Normal;
        }

        public void SetModified()
        {
            if (itemState == DataItemState.Normal)
                itemState = DataItemState.Modified;
            if (editLevel == 0)
                OnItemChanged(DataItemAction.Change);
        }

        public void BeginEdit()
        {
            editLevel++;
        }

        public void EndEdit()
        {
            if (editLevel > 0 && --editLevel == 0 && itemState == DataItemState.Modified)
                OnItemChanged(DataItemAction.Change);
        }

        protected virtual void OnItemChanged(DataItemAction action)
        {
            DataItemChangeEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new DataItemChangeEventArgs(this, action));
        }
    }

    public partial class DataItemChangeEventArgs : EventArgs
    {
        public DataItemChangeEventArgs(object item, DataItemAction action)
        {
            Item = item;
            Action = action;
        }

        public object Item { get; private set; }
        public DataItemAction Action { get; private set; }
    }

    public partial class DataItemCommitEventArgs : EventArgs
    {
        public DataItemCommitEventArgs(object item, DataItemState state)
        {
            Item = item;
            State = state;
        }

        public object Item { get; private set; }
        public DataItemState State { get; private set; }
    }

    public partial interface IMobileList<TI> : IEnumerable<TI>
    {
        int Count { get; }
        TI this[int index] { get; }
        bool Remove(TI item);
    }

    public abstract partial class DataItemListInternal
    {
        public event DataItemChangeEventHandler ItemChanged;

        protected void OnListChanged(object item, DataItemAction action)
        {
            DataItemChangeEventHandler handler = ItemChanged;
            if (handler != null)
                handler(this, new DataItemChangeEventArgs(item, action));
        }
    }

    /// <summary>
    /// A list of data items. Add and Remove change the list and raise ItemChanged; the List*
    /// members change it quietly, as loading does.
    /// </summary>
    public partial class DataItemList<T, TI> : DataItemListInternal, IList<TI>, IMobileList<TI> where T : class, TI
    {
        readonly List<T> items = new List<T>();
        readonly List<T> removed = new List<T>();
        readonly object syncRoot = new object();
        int syncVersion;

        public object SyncRoot { get { return syncRoot; } }
        public int SyncVersion { get { return syncVersion; } }
        public int Count { get { lock (syncRoot) return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public TI this[int index]
        {
            get { lock (syncRoot) return items[index]; }
            set { lock (syncRoot) items[index] = (T)value; }
        }

        public virtual void Add(TI item)
        {
            lock (syncRoot)
                items.Add((T)item);
            OnListChanged(item, DataItemAction.Add);
        }

        public void Insert(int index, TI item)
        {
            lock (syncRoot)
                items.Insert(index, (T)item);
            OnListChanged(item, DataItemAction.Insert);
        }

        public virtual bool Remove(TI item)
        {
            bool ok;
            lock (syncRoot)
            {
                ok = items.Remove((T)item);
                if (ok)
                    removed.Add((T)item);
            }
            if (ok)
                OnListChanged(item, DataItemAction.Remove);
            return ok;
        }

        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }

        public void Clear()
        {
            foreach (TI item in ToArray())
                Remove(item);
        }

        public void ListAdd(T item)
        {
            lock (syncRoot)
                items.Add(item);
        }

        public void ListClear()
        {
            lock (syncRoot)
            {
                items.Clear();
                removed.Clear();
            }
        }

        public void ListSort(Comparison<T> comparison)
        {
            lock (syncRoot)
                items.Sort(comparison);
        }

        public void AcceptChanges()
        {
            lock (syncRoot)
            {
                foreach (T item in items)
                {
                    IDataItem dataItem = item as IDataItem;
                    if (dataItem != null)
                        dataItem.AcceptChanges();
                }
                removed.Clear();
                syncVersion++;
            }
        }

        public int IndexOf(TI item)
        {
            lock (syncRoot)
                return items.IndexOf((T)item);
        }

        public bool Contains(TI item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(TI[] array, int arrayIndex)
        {
            lock (syncRoot)
                for (int i = 0; i < items.Count; i++)
                    array[arrayIndex + i] = items[i];
        }

        T[] ToArray()
        {
            lock (syncRoot)
                return items.ToArray();
        }

        public IEnumerator<TI> GetEnumerator()
        {
            foreach (T item in ToArray())
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial interface IMobileSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
        SyncState SyncState { get; }
    }

    public partial interface IMobileReadSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        SyncState SyncState { get; }
    }

    public partial interface IMobileWriteSync
    {
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    public partial interface IMobileListSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        SyncState SyncState { get; }
    }

    public partial interface IMobilePrepareLoadSync
    {
        IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState);
    }

    public partial interface IMobileProgressiveReadSync
    {
    }

    public partial interface IMobileResManager : IMobilePrepareLoadSync
    {
    }

    public partial interface IMobileResLoadWay
    {
    }

    public partial interface IMediaCapacitability
    {
        MediaCapacitability Capacitabilities { get; }
    }

    public partial interface IEncodeParams
    {
        Size ScreenSize { get; }
        MediaType MediaType { get; }
        MobilePlatformID Platform { get; }
    }

    /// <summary>Loads through the derived class's OnLoad on a task of its own.</summary>
    public abstract partial class ReadSync
    {
        SyncState syncState = SyncState.None;

        protected ReadSync()
        {
        }

        public SyncState SyncState { get { return syncState; } }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            syncState = SyncState.Loading;
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                bool ok = OnLoad(task, state);
                syncState = ok ? SyncState.Loaded : SyncState.Failed;
                return ok;
            }, userState, completed, userState).Start();
        }

        protected abstract bool OnLoad(AsyncTask task, object userState);
    }

    public partial interface IStorageSpaceInfo
    {
        string Name { get; }
        long Total { get; }
        long Available { get; }
        long Used { get; }
        StoreMedium StoreMedium { get; }
        string RootPath { get; }
        StorageMountState MountState { get; }
        bool CanWrite { get; }
    }

    public partial interface IStorageSpaceInfos
    {
        IStorageSpaceInfo Memory { get; }
        IStorageSpaceInfo Card { get; }
        IStorageSpaceInfo ExternalCard { get; }
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        event EventHandler MountedChanged;
    }

    public partial interface IRecoveryManager
    {
        IAsyncTask RawScan(RawScanType scanType, RawScanFileType scanFileTypes, SyncCompletedHandler completed, object userState);
    }

    public partial interface IDeviceInfo
    {
        string SerialNumber { get; }
        Size ScreenSize { get; }
    }

    /// <summary>What the host knows of a device: taken from its connection's USB info.</summary>
    public partial class DeviceInfo : IDeviceInfo
    {
        public DeviceInfo(IDeviceBaseInfo baseInfo)
        {
            SerialNumber = baseInfo.PSN;
        }

        public string SerialNumber { get; private set; }
        public Size ScreenSize { get { return Size.Empty; } }
    }

    public partial interface IDeviceBaseInfo
    {
        MobilePlatformID OSPlatform { get; }
        string PSN { get; }
    }

    public partial interface IUSBDeviceBaseInfo : IDeviceBaseInfo
    {
        USBDeviceNode DeviceNode { get; }
    }

    public partial class USBDeviceNode
    {
        public USBDeviceNode(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; private set; }
    }

    public partial interface IDeviceConnection
    {
        IDeviceBaseInfo DeviceInfo { get; }
        DeviceConnectionStatus Status { get; }
        object GetService(Type serviceType);
        T GetService<T>() where T : class;
    }

    public partial interface IMobileDevice : IDisposable
    {
        IDeviceInfo DeviceInfo { get; }
        IDeviceConnection Connection { get; }
        DeviceCapacitabilities Capacitabilities { get; }
        IStorageSpaceInfos StorageInfos { get; }
        IContactManager ContactManager { get; }
        ISmsManager SmsManager { get; }
        ICallManager CallManager { get; }
        IPhotoManager PhotoManager { get; }
        IMusicManager MusicManager { get; }
        IVideoManager VideoManager { get; }
        IAppDocumentManager AppDocumentManager { get; }
        IWhatsappManager WhatsappManager { get; }
    }

    public partial interface IFileManager
    {
        IAsyncTask PutFile(string devicePath, IFileProvider source, SyncCompletedHandler completed, object userState);
    }
    public partial interface IDaemonManager { }
    public partial interface IDeviceSettings { }
    public partial interface IDataStatistics
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        SyncState SyncState { get; }
    }
    public partial interface IAppManager { }
    public partial interface IMediaLibManager { }
    public partial interface IBlockedListManager { }
    public partial interface ICalendarManager { }
    public partial interface IAlarmClockManager { }
    public partial interface IBrowserMarkManager { }
    public partial interface IBrowserHistoryManager { }
    public partial interface INotesManager { }
    public partial interface IRingtoneManager { }
    public partial interface IRecordingManager { }
    public partial interface IVoicemailManager { }
    public partial interface IReminderManager { }
    public partial interface IWeChatManager { }
    public partial interface IAppListManager { }
}

namespace ZALRELIN.Device.Management
{
    /// <summary>The devices the host has opened, as it registers them.</summary>
    public static partial class DeviceManager
    {
        static readonly List<IMobileDevice> devices = new List<IMobileDevice>();

        public static List<IMobileDevice> Devices { get { return devices; } }
    }
}
