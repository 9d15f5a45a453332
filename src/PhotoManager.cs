/*
 * Serves as the photo manager of a BrokenDevice. It owns the PhotoFolderList, tracks sync state
 * and version, and announces each scanned item through ContentItemCommited. AddScanMedia puts scan
 * results into the recovery folder, which is created on first use, then raises the commit event.
 * Load runs an async task that moves the state to Started and raises SyncVersion. CheckLoad clears
 * the folders while the state is anything else, and PrepareSave uses the same state to decide
 * whether a load is needed. Save, ClearAll and CheckSave return null.
 */
using System;
using System.Security.Cryptography;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken.Recovery;
using System.Diagnostics;

namespace ZALRELIN.Device.Android.Broken
{
	class PhotoManager : IPhotoManager
	{
		#region Construct
		internal PhotoManager(BrokenDevice device)
		{
			this.device = device;
			this.folderList = new PhotoFolderList(this);
		}
		#endregion

		#region IPhotoManager Members

		public PhotoFolderList Folders
		{
			get
			{
				return folderList;
			}
		}

		IPhotoFolderList IPhotoManager.Folders
		{
			get
			{
				return folderList;
			}
		}

		/// <summary>
		/// 获取收藏文件夹列表
		/// </summary>
		public IFavoriteFolders FavoriteFolders
		{
			get { return null; }
		}
        
        public IScanMedia AddScanMedia( ScanMedia media )
        {
            // Locks are taken folder list first, then the recovery folder's items. Because the
            // RecoveryFolder getter runs under the outer lock, concurrent AddScanMedia calls
            // cannot both create a recovery folder.
            lock (folderList.SyncRoot)
            {
                IScanMedia scanMedia = null;

                lock (this.folderList.RecoveryFolder.Items.SyncRoot)
                {
                    scanMedia = this.folderList.RecoveryFolder.Items.Add(media);
                }
                // The cast holds because PhotoList.Add returns a Photo. The event is raised after
                // the items lock is released but while the folder list lock is still held, so
                // handlers run inside it.
                OnContentItemCommited(new DataItemCommitEventArgs((Photo)scanMedia, DataItemState.Added));
                return scanMedia;
            }
        }
		#endregion
		#region IDisposable Members
		/// <summary>
		/// The finalizer and Dispose both route to Dispose(bool), which releases nothing.
		/// </summary>
		~PhotoManager()
		{
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected void Dispose(bool disposing)
		{
		}
		#endregion

		#region IMobileSync Members
		private bool OnLoadWork(AsyncTask task, object userState)
		{
			bool result = false;
            lock (this.syncRoot)
            {
                if (syncState == SyncState.Started)
                {
                    result = true;
                }
                else
                {
                    syncState = SyncState.Starting;
                    result = true;
                }
                // Both branches set result to true, so every load ends in Started. Two loads from
                // None give state Started and SyncVersion 2, and a load while already Started
                // still raises the version.
                if (result)
                    syncState = SyncState.Started;
                else
                    syncState = SyncState.Failed;

                syncVersion++;
               
            }
            return result;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = new AsyncTask(OnLoadWork, null, callback, userState);
			task.Start();
			return task;
		}

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		#endregion

		#region IMobilePrepareLoadSync Members
        
		public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
		{
			// The state is read without taking syncRoot. Before a load has run, the whole folder
			// list is emptied, recovery folder included; the next RecoveryFolder read then builds
			// a new one, because the old one is no longer contained.
			if (this.syncState != SyncState.Started)
			    this.folderList.ListClear();

			return null;
		}
		#endregion

		#region IMobilePrepareSaveSync Members

		/// <summary>
		/// Edit and Sort answer at once when the data is already loaded, and load otherwise. Clear
		/// calls ClearAll, and any other purpose throws ArgumentOutOfRangeException.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.Edit:
				case PurposeOfPrepareSave.Sort:
                    {
                        if (this.SyncState == SyncState.Started )
                        {
                            return new DummyAsyncTask(true, completed, userState);
                        }
                        else
                        {
                            return Load(completed, userState);
                        }
                    }
				case PurposeOfPrepareSave.Clear:
				{
						// ClearAll returns null, so this purpose yields null rather than a task.
						return ClearAll(completed, userState);
				}

			}
			throw new ArgumentOutOfRangeException("Purpose");
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		#endregion

		#region IMobileListSync Members

		public SyncState SyncState
		{
			get { return syncState; }
		}

		public int SyncVersion
		{
			get { return this.syncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Photo; }
		}


		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{

			return null;
		}
		#endregion

		#region IMobileSync Members

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			return null;
		}

		#endregion
		#region private members
		/// <summary>
		/// Guards syncState and syncVersion in OnLoadWork, and is handed out through SyncRoot.
		/// </summary>
		private object syncRoot = new object();
		private BrokenDevice device;
		private PhotoFolderList folderList;
		
		private int syncVersion = 0;
		protected SyncState syncState = SyncState.None;
		internal BrokenDevice Device { get { return device; } }
		public object SyncRoot { get { return this.syncRoot; } }
		
		public int PhotoCount
		{
			get
			{
				int count = 0;
				foreach (PhotoFolder f in folderList)
				{
					// Counts the photos in every folder, the recovery folder included, and writes
					// the total to the trace output on each read.
					count += f.Items.Count;
				}
				System.Diagnostics.Trace.WriteLine(string.Format("PhotoCount = {0}", count));
				return count;
			}
		}
		
		public int LibraryPhotoCount
		{
			get
			{
				int count = 0;
				PhotoFolder folder = folderList.LibraryFolder;
				// With no Library folder the count is 0.
				if (folder != null)
				{
				    count = folder.Items.Count;
				}
				return count;
			}
		}
		
		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.WriteCalc | MobileSyncMethods.ReadSaveLoad | MobileSyncMethods.WriteClearAll; }
		}

		/// <summary>
		/// One array is shared by every manager and returned as is, so a change made through
		/// SupportFileExtensions is seen everywhere. Entries carry no leading dot.
		/// </summary>
		static string[] supportFileExtensions = new string[] {"jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff"};
		
		public string[] SupportFileExtensions 
		{
			get { return supportFileExtensions; }
		}

		public IEncodeParams EncodeParams
		{
			get
			{
				// Built anew on each read from the device's screen size.
				return Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Picture, MobilePlatformID.Broken);
			}
		}
		public MediaCapacitability Capacitabilities
		{
			get
			{
				return 
					MediaCapacitability.Delete |
					MediaCapacitability.GetThumbnail |
					MediaCapacitability.Read |
                    MediaCapacitability.Write
                    ;
			}
		}

		public MobileResLoadWays LoadWays
		{
			get{ return MobileResLoadWays.Broken; }
		}

        public event DataItemCommitEventHandler ContentItemCommited = null;
        void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            // Copying the delegate first means a handler removed between the check and the call
            // cannot turn the call into a null call.
            DataItemCommitEventHandler handler = this.ContentItemCommited;
            if (handler != null)
            {
                handler(this, e);
            }
        }
		#endregion
	}
}
