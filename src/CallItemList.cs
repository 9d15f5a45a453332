/*
 * Loads the call log from the recovered phone database as a background task. The worker returns at
 * once if the list is already Completed. Otherwise it clears the list and makes sure the shared
 * phone database fetch has succeeded. It then runs the call log scan task and parses the result
 * database into CallItem objects. Recovered records that equal an entry already in the list are
 * skipped. Saving returns null.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken
{
    class CallItemList : DataItemList<CallItem, ICallItem>, ICallItemList
    {
        private CallManager owner;
        private SyncState syncState;
        private MobileResLoadWay loadWay;

        public CallItemList(CallManager owner)
        {
            this.owner = owner;
        }



        /// <summary>
        /// Delegates with a page size of 50, which the worker does not use.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return Load(50, null, callback, userState);
        }

        public IAsyncTask Load(MobileResLoadWay loadWay, SyncCompletedHandler callback, object userState)
        {
            this.loadWay = loadWay;
            return Load(50, null, callback, userState);            
        }

        /// <summary>
        /// The task is started before it is returned, so the load begins immediately.
        /// </summary>
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler callback, object userState)
        {
            //应用方式是读全部数据库，pageSize无意义
            return AsyncTask.NewTask(string.Empty,
                new AsyncTaskFunc<int, SyncPageReadHandler>(LoadWorker),pageSize,pageCompleted, callback,userState).Start();
        }

        /// <summary>
        /// State stays Working after any failed step, whether fetch, scan or parse; since only
        /// Completed short-circuits, the next call runs the whole sequence again.
        /// </summary>
        bool LoadWorker(AsyncTask task, int pageSize, SyncPageReadHandler pageCompleted)
        {
            if (syncState == SyncState.Completed)
            {
                return true;
            }
            bool result = false;
            syncState = SyncState.Working;
            // Clearing first keeps a retried load from adding the same records twice.
            this.ListClear();
            GetPhoneDBTask getDBTask = owner.Device.LoadPhoneDBtask;
            if (!getDBTask.IsSuccessCompleted)
            {
                result = task.ExecuteTask(getDBTask);
            }
            else
            {
                result = true;
            }
            if (result)
            {
                // Every load attempt builds a new scan task, which first initialises the native
                // engine.
                result = task.ExecuteTask(owner.Device.GetScanDBTask(DBScanType.CallLog));
                if (result)
                {
                    try
                    {
                        // A parse error fails the load, and the list is not marked Completed, so
                        // the next load reads it again.
                        ParseDB();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                    finally
                    {
                        if (result)
                        {
                            syncState = SyncState.Completed;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only recovered records are checked. owner.CallLog is this same list, so each one is
        /// compared against items added earlier in the same parse; records not marked recovered are
        /// always added.
        /// </summary>
        private bool Find(BaseCalllogRecord newRecord)
        {
            if (newRecord.IsRecovered)
            {
                foreach (CallItem item in owner.CallLog)
                {
                    if (item.Equal(newRecord))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void ParseDB()
        {
            // Prefers calllog.db with table "calls"; if that file is absent it uses logs.db in the
            // same folder with table "logs".
            string dbPath = owner.Device.ScanCallsDBPath;
            string table = "calls";
            if (!File.Exists(dbPath))
            {
                dbPath = owner.Device.ScanLogsDBPath;
                table = "logs";
            }
            using (AndroidCalllogDB db = new AndroidCalllogDB(dbPath, table, false))
            {
                // A database that does not exist leaves the list empty, yet the load still counts
                // as successful and becomes Completed.
                if (db.Exists)
                {
                    foreach (BaseCalllogRecord record in db.GetItems())
                    {
                        if (!Find(record))
                        {
                            CallItem item = new CallItem(owner,record);
                            this.ListAdd(item);
                            item.AcceptChanges();
                        }
                    }
                }
            }
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }


        private void OnSaveItems(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Completed)
            {
                syncState = SyncState.Completed;
            }
        }

        public MobileSyncMethods SupportSyncMethods 
        { 
            get { return MobileSyncMethods.All; } 
        }

        public SyncState SyncState 
        { 
            get { return this.syncState; }
            internal set { this.syncState = value; }
        }

        public MobileSyncSupports SyncSupports 
        { 
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write; } 
        }

        /// <summary>
        /// Creates the item with a random id and adds it through the base list's Add.
        /// </summary>
        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallItem item = new CallItem(owner, number,time,duration,calltype);
            Add(item);
            return item;
        }

        /// <summary>
        /// Linear search that returns the first item with the given id, or null when none matches.
        /// </summary>
        public CallItem Find(int id)
        {
            foreach (CallItem item in this)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        ICallItem ICallItemList.Find(int id)
        {
            return Find(id);
        }
    }
}
