/*
 * Manages the application-document view of a recovery device: it owns one AppDocumentList and
 * keeps a back reference to the BrokenDevice. Scanned files are pushed in through AddScanMedia,
 * and each one is announced by the ContentItemCommited event. Loading through the base class only
 * runs the list's load task, which marks the list Completed.
 */
using ZALRELIN.Device.Base;
using IO = System.IO;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
    internal class AppDocumentManager : BaseMobileReadSync, IAppDocumentManager
    {
        BrokenDevice device;
        AppDocumentList documents;


        /// <summary>
        /// Every scanned file is filed under this one app id, with appName used as both the name
        /// and the sandbox name.
        /// </summary>
        string virtualAppId = "com.syromex.sdcard";
        string appName = "syromex";

        public AppDocumentManager(BrokenDevice device)
            : base()
        {
            this.device = device;
            this.documents = new AppDocumentList(this);
        }

        /// <summary>
        /// Clears the list when it has not finished loading, so a later load starts empty. It
        /// starts no task and always returns null.
        /// </summary>
        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (documents.SyncState != SyncState.Completed)
                documents.ListClear();
            return null;
        }

        public IScanMedia AddScanMedia(ScanMedia media)
        {
            AppDocumentItem item = (AppDocumentItem)documents.Add(virtualAppId, appName, appName);
            // Locking the file list's SyncRoot keeps each add together with its event, so handlers
            // run under the lock and see files in the order they were added.
            lock (item.Documents.SyncRoot)
            {
                IScanMedia file = item.Documents.AddFile(media);
                OnContentItemCommited(new DataItemCommitEventArgs((AppDocumentFile)file, DataItemState.Commited));
                return file;
            }
        }

        protected override bool OnLoad(AsyncTask task, object userState)
        {
            // Runs the list's load task inside this manager's task instead of starting it
            // separately.
            return task.ExecuteTask(documents.GetLoadTask(null, null));
        }

        public BrokenDevice Device
        {
            get { return device; }
        }

        IAppDocumentList IAppDocumentManager.Apps
        {
            get { return documents; }
        }

        public AppDocumentList Apps
        {
            get { return documents; }
        }

        public event DataItemCommitEventHandler ContentItemCommited;
        void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            DataItemCommitEventHandler handler = ContentItemCommited;
            if (handler != null)
                handler(this, e);
        }

        private static string[] supportFileExtensions = new string[] { "*" };
        public string[] SupportFileExtensions
        {
            get
            {
                return supportFileExtensions;
            }
        }


        public IEncodeParams EncodeParams
        {
            get
            {
                return null;
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Open | MediaCapacitability.Read | MediaCapacitability.Write;
            }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.ProgressiveRead;
            }
        }
    }
}
