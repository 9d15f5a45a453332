/*
 * Holds a device's application documents as a two-level tree. AppDocumentList keeps one
 * AppDocumentItem per app id, and each item owns an AppDocumentFileList of AppDocumentFile
 * entries. Entries arrive when the manager calls Add and then AddFile, not through loading; Load
 * only moves the list's sync state so that anyone waiting on a load sees Completed. Saving is
 * refused at list level. The owner passed into each constructor lets a file reach the manager and,
 * through it, the device.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Broken.Recovery;
using IO = System.IO;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// Top-level list of apps. Its sync members report that only loading is allowed, which matches
    /// both Save overloads throwing NotSupportedException.
    /// </summary>
    internal class AppDocumentList : DataItemList<AppDocumentItem, IAppDocumentItem>, IAppDocumentList
    {
        AppDocumentManager owner;
        public AppDocumentList(AppDocumentManager owner)
            : base()
        {
            this.owner = owner;
        }

        #region IAppDocumentList Members

        /// <summary>
        /// Returns the existing item when appId is already present, so later calls with the same id
        /// keep the first appName and sandboxName. Only a new id creates and appends an item.
        /// </summary>
        public IAppDocumentItem Add(string appId, string appName, string sandboxName)
        {

            IAppDocumentItem item = Find(appId);
            if (item == null)
            {
                item = new AppDocumentItem(owner, appId, appName, sandboxName);
                base.Add(item);
            }

            return item;
        }

        public IAppDocumentItem Find(string appId)
        {

            // Linear scan with string ==, so matching is ordinal and case-sensitive, and a null
            // appId matches an item whose AppId is null. The first match wins.
            foreach (IAppDocumentItem item in this)
            {
                if (item.AppId == appId)
                    return item;
            }

            return null;
        }
        #endregion

        #region IMobileListSync Members

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the same task that GetLoadTask builds. Callers that run it inside another task,
        /// as the manager's OnLoad does, take it from GetLoadTask and execute it themselves.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = GetLoadTask(completed, userState);
            task.Start();

            return task;
        }

        public AsyncTask GetLoadTask(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(OnLoadWorker, true, completed, userState);
        }

        /// <summary>
        /// Written only inside OnLoadWorker under syncRoot. It is read without the lock by the
        /// SyncState property and by the manager's CheckLoad.
        /// </summary>
        SyncState syncState;
        object syncRoot = new object();
        /// <summary>
        /// The list itself is filled through AddScanMedia, so this worker only moves the state to
        /// Completed under the lock. As the code stands, both branches set result to true, so the
        /// result is always Completed.
        /// </summary>
        bool OnLoadWorker(AsyncTask task, object userState)
        {
            bool result = false;
            lock (syncRoot)
            {
                if (syncState != SyncState.Completed)
                {
                    syncState = SyncState.Syncing;

                    result = true;
                }
                else
                    result = true;

                if (result)
                    syncState = SyncState.Completed;
                else
                    syncState = SyncState.Faulted;
            }

            return syncState == SyncState.Completed;
        }

        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.AllowLoad; }
        }

        #endregion
    }

    internal class AppDocumentItem : DataItem<BaseAppDocRecord>, IAppDocumentItem
    {
        AppDocumentManager owner;
        AppDocumentFileList docs;
        /// <summary>
        /// Stores the identifiers in the backing record. RootPath reads the same record, but this
        /// constructor does not set rootpath, so it keeps the record's default.
        /// </summary>
        public AppDocumentItem(AppDocumentManager owner, string appId, string appName, string sandboxName)
        {
            this.owner = owner;
            this.docs = new AppDocumentFileList(this);
            Record.appid = appId;
            Record.appname = appName;
            Record.sandboxName = sandboxName;
        }

        #region IThumbnailMedia 成员

        /// <summary>
        /// No thumbnails are offered for an app: both thumbnail members return null instead of a
        /// task, so callers have to check for null.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        public AppDocumentManager Owner
        {
            get { return owner; }
        }

        public string AppId
        {
            get { return Record.appid; }
        }

        public string AppName
        {
            get { return Record.appname; }
        }

        public string SandBoxName 
        {
            get
            {
                return Record.sandboxName;
            }        
        }

        public string RootPath
        {
            get
            {
                return Record.rootpath;
            }        
        }

        /// <summary>
        /// The explicit interface member and the public property return the same
        /// AppDocumentFileList instance created in the constructor.
        /// </summary>
        IAppDocumentFileList IAppDocumentItem.Documents
        {
            get { return docs; }
        }

        public AppDocumentFileList Documents
        {
            get
            {
                return docs;
            }
        }
    }

    internal class AppDocumentFileList : DataItemList<AppDocumentFile, IAppDocumentFile>,
        IAppDocumentFileList
    {
        AppDocumentItem owner;
        public AppDocumentFileList(AppDocumentItem owner)
            : base()
        {
            this.owner = owner;
        }

        #region IAppDocumentFileList Members

        /// <summary>
        /// Wraps a scanned media entry and appends it without looking for an existing path, so
        /// adding the same media twice gives two entries.
        /// </summary>
        public IScanMedia AddFile(ScanMedia media)
        {
            AppDocumentFile file = new AppDocumentFile(owner, media);
            this.Add(file);
            return file;
        }

        /// <summary>
        /// Passes an empty localPath, so a file added by name starts with an empty LocalPath.
        /// </summary>
        public IAppDocumentFile AddFile(string fileName)
        {
            AppDocumentFile file = new AppDocumentFile(owner, fileName, "");
            this.Add(file);
            return file;
        }

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively; this returns the first file whose
        /// Path matches, or null.
        /// </summary>
        public IAppDocumentFile Find(string path)
        {

            foreach (IAppDocumentFile file in this)
            {
                if (string.Equals(file.Path, path))
                    return file;
            }

            return null;
        }
        #endregion

    }
}
