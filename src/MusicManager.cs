/*
 * Owns the device's music list and playlists and tracks whether the music library counts as
 * loaded. Scanned files enter through AddScanMedia, which appends to the list and raises
 * ContentItemCommited. Load starts a task running OnLoadWork, which marks the manager Loaded and
 * bumps SyncVersion under syncRoot; PrepareSave for synchronize or backup reuses that path, and
 * CheckLoad clears the list and playlists while the manager is not yet Loaded. The remaining
 * members report fixed capabilities such as manual sync, progressive reading and the supported
 * file extensions.
 */
namespace ZALRELIN.Device.Android.Broken
{
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Broken.Recovery;
    using ZALRELIN.Device.Base;
    using ZALRELIN.Conversion;
    using System;

    internal class MusicManager : IMusicManager, IMobileResManager, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability, IMobilePrepareLoadSync, IMobileProgressiveReadSync, IMobileResLoadWay
    {
        private BrokenDevice device;
        private MusicList musicList;
        private Playlists playlists;
        /// <summary>
        /// syncRoot serializes OnLoadWork runs only; AddScanMedia locks musicList.SyncRoot instead,
        /// so loading and adding do not exclude each other.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Extensions are lower case without a leading dot, and SupportFileExtensions hands out
        /// this same array rather than a copy.
        /// </summary>
        private string[] supportExtensionList = new string[] { "aac", "m4a", "mp3", "wma", "m4r", "m4b" };
        private int syncVersion;
        protected SyncState syncState;

        public event DataItemCommitEventHandler ContentItemCommited;

        public MusicManager(BrokenDevice device)
        {
            this.device = device;
            this.musicList = new MusicList(this);
            this.playlists = new Playlists(this);
        }

        public IScanMedia AddScanMedia(ScanMedia media)
        {
            lock (this.musicList.SyncRoot)
            {
                IScanMedia scanMedia = this.musicList.Add(media);
                // The event is raised inside the lock, so handlers run while musicList.SyncRoot is
                // held; the as cast succeeds because MusicList.Add returns a Music.
                this.OnContentItemCommited(new DataItemCommitEventArgs(scanMedia as Music, DataItemState.Online));
                return scanMedia;
            }
        }

        public BrokenDevice Device
        {
            get
            {
                return this.device;
            }
        }

        public IAsyncTask CheckLoad(PurposeOfPrepareLoad purpose, SyncCompletedHandler completed, object userState)
        {
            if (this.syncState != SyncState.Loaded)
            {
                // The state is not changed here, so a later Load still runs its work and marks the
                // manager Loaded.
                this.musicList.ListClear();
                this.playlists.Clear();
            }
            return null;
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        private void OnContentItemCommited(DataItemCommitEventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot turn it into null.
            DataItemCommitEventHandler handler = this.ContentItemCommited;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected bool OnLoadWork(AsyncTask task, object userState)
        {
            lock (this.syncRoot)
            {
                bool isSuccess = false;
                if (this.syncState == SyncState.Loaded)
                {
                    isSuccess = true;
                }
                else
                {
                    // Both branches end with isSuccess true, so every run leaves the state Loaded
                    // and adds one to syncVersion: from a fresh manager the first Load gives
                    // version 1 and a second gives 2.
                    this.syncState = SyncState.Loading;
                    isSuccess = true;
                }
                if (isSuccess)
                {
                    this.syncState = SyncState.Loaded;
                }
                else
                {
                    this.syncState = SyncState.Failure;
                }
                this.syncVersion++;
                return isSuccess;
            }
        }

        /// <summary>
        /// For sync and backup an already loaded manager finishes at once with a completed task.
        /// The ClearAll purpose calls ClearAll, and any other purpose throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Synchronize:
                case PurposeOfPrepareSave.Backup:
                    if (this.SyncState == SyncState.Loaded)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    // When not yet loaded, the caller's completed handler and userState go to a
                    // newly started Load task.
                    return this.Load(completed, userState);

                case PurposeOfPrepareSave.ClearAll:
                    return this.ClearAll(completed, userState);
            }
            throw new ArgumentOutOfRangeException("Purpose");
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The task is started before being returned; its completion goes to callback with
            // userState.
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(this.OnLoadWork), null, callback, userState);
            task.Start();
            return task;
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IPlaylists Playlists
        {
            get
            {
                return this.playlists;
            }
        }

        public IAudioList Musics
        {
            get
            {
                return this.musicList;
            }
        }

        public IAudioCategoryList Artists
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Albums
        {
            get
            {
                return null;
            }
        }

        public IAudioCategoryList Genres
        {
            get
            {
                return null;
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                return this.supportExtensionList;
            }
        }

        public SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.syncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.ManualSync;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Combination;
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Each read calls BuildAudioEncodeParams with the BlackBerry platform id.
                return EPEncodeParams.BuildAudioEncodeParams(MobilePlatformID.BlackBerry);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                // Metadata, thumbnails and full file data are advertised together as one flag set.
                return (MediaCapacitability.CanGetMetaData | MediaCapacitability.CanGetThumbnail | MediaCapacitability.CanGetFullData);
            }
        }

        public MobileResLoadWays LoadWays
        {
            get
            {
                return MobileResLoadWays.SupportProgressiveRead;
            }
        }
    }
}
