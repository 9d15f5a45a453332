/*
 * Manages the device's videos through a VideoFolderList. Scan results enter through AddScanMedia,
 * which puts them into the recovery folder and raises ContentItemCommited. Load runs OnLoadWork,
 * which moves syncState to Synced under syncRoot and raises syncVersion. CheckLoad clears the
 * folders while the state is not Synced. PrepareSave either loads, reports done at once, or calls
 * ClearAll, depending on the purpose.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	internal class VideoManager :IVideoManager
	{
		private BrokenDevice device;
		private VideoFolderList folderList;
		private string[] supportExtensionList = { "mp4", "3gp", "3g2", "avi", "wmv", "m4v" };
		private int syncVersion;
		protected SyncState syncState;
		private object syncRoot = new object();



		public VideoManager(BrokenDevice device)
		{
			this.device = device;
			this.folderList = new VideoFolderList(this);
		}

		/// <summary>
		/// Locks the folder list, then the recovery folder's items. The list lock is taken first
		/// because reading RecoveryFolder may add a new recovery folder to the list. The commit
		/// event is raised after the inner lock is released. The "as Video" cast yields null for
		/// items that are not Video.
		/// </summary>
		public IScanMedia AddScanMedia(ScanMedia media)
		{
			lock (folderList.SyncRoot)
			{
				IScanMedia scanMedia;
				lock (folderList.RecoveryFolder.Items.SyncRoot)
				{
					scanMedia = folderList.RecoveryFolder.Items.Add(media);
				}
				OnContentItemCommited(new DataItemCommitEventArgs(scanMedia as Video, DataItemState.Commited));
				return scanMedia;
			}
		}

		#region IVideoManager Members

		public virtual IVideoFolderList Folders
		{
			get { return this.folderList; }
		}

		/// <summary>
		/// Sums the item counts of every folder and writes the total to the trace output on each
		/// read.
		/// </summary>
		public virtual int VideoCount
		{
			get
			{
				int count = 0;
				foreach (VideoFolder folder in this.folderList)
				{
					count += folder.Items.Count;
				}
				System.Diagnostics.Trace.WriteLine(string.Format("VideoCount = {0}", count));
				return count;
			}
		}

		#endregion

		public BrokenDevice Device
		{
			get { return this.device; }
		}


		#region IMobileResManager Members

		public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		/// <summary>
		/// Clearing the list drops the recovery folder too, so the next RecoveryFolder read builds
		/// a fresh one on ScanSavePath.
		/// </summary>
		public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
		{
			if (this.syncState != SyncState.Synced)
			{
				this.folderList.ListClear();
			}
			return null;
		}

		/// <summary>
		/// Any purpose other than the three handled ones throws ArgumentOutOfRangeException.
		/// </summary>
		public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
				case PurposeOfPrepareSave.Backup:
				case PurposeOfPrepareSave.UpdateSignalRes:
					// Backup and update load first unless already synced; overwrite calls
					// ClearAll instead.
					if (this.SyncState == SyncState.Synced)
					{
						return new DummyAsyncTask(true, completed, userState);
					}
					else
					{
						return this.Load(completed, userState);
					}
				case PurposeOfPrepareSave.OverwriteSignalRes:
					return this.ClearAll(completed, userState);
				default:
					throw new ArgumentOutOfRangeException("Purpose");
			}
		}

		public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		#region IMobileListSync Members

		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			throw new NotImplementedException();
		}


		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.List; }
		}

		#endregion

		#region IMobileSync Members

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			throw new NotImplementedException();
		}

		#endregion


		#region IVideoManager Members

		public string[] SupportFileExtensions
		{
			get { return this.supportExtensionList; }
		}

		#endregion

		#region IMobileReadSync Members

		public SyncState SyncState
		{
			get { return this.syncState; }
		}

		public int SyncVersion
		{
			get { return this.syncVersion; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Get; }
		}

		#endregion

		#region IMediaCapacitability Members

		public IEncodeParams EncodeParams
		{
			get {
				// Built anew on each read from the device's screen size, for video in the Avi
				// platform setting.
				return Conversion.EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Video, MobilePlatformID.Avi);
			}
		}

		public MediaCapacitability Capacitabilities
		{
			get { return MediaCapacitability.Backup | MediaCapacitability.CanBackup | MediaCapacitability.CanSupportMediaWrite | MediaCapacitability.SupportMediaWrite; }
		}

		#endregion

		#region IMobileResLoadWay Members

		public MobileResLoadWays LoadWays
		{
			get { return MobileResLoadWays.ImportOnly; }
		}

		#endregion

		#region Event dipacher
		/// <summary>
		/// 引发ContentItemCommited事件
		/// </summary>
		private void OnContentItemCommited(DataItemCommitEventArgs e)
		{
			DataItemCommitEventHandler handler = this.ContentItemCommited;
			if (handler != null)
				handler(this, e);
		}

		public event DataItemCommitEventHandler ContentItemCommited;
		#endregion

		#region load
		/// <summary>
		/// Runs under syncRoot and leaves syncState at Synced. syncVersion rises by one on every
		/// run, even when the state was already Synced, so 0 becomes 1, then 2.
		/// </summary>
		protected bool OnLoadWork(AsyncTask task, object userState)
		{
			bool isSuccess = false;
			lock (this.syncRoot)
			{
				if (this.syncState == SyncState.Synced)
				{
					isSuccess = true;
				}
				else
				{
					this.syncState = SyncState.Syncing;
					isSuccess = true;
				}
				if (isSuccess)
				{
					this.syncState = SyncState.Synced;
				}
				else
				{
					this.syncState = SyncState.NotSynced;
				}
				this.syncVersion++;
			}
			return isSuccess;
		}

		/// <summary>
		/// The task is started here and wraps OnLoadWork; callback gets the result through the
		/// task.
		/// </summary>
		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = new AsyncTask(this.OnLoadWork, null, callback, userState);
			task.Start();
			return task;
		}
		#endregion
	}
}
