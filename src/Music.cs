/*
 * Represents one audio file found by a media scan, keeping most metadata in a MusicRecord held by
 * the DataItem base while the string Id, download state and validity live in members of this
 * class. MusicList creates each item and sets its Path under the device's scan save folder. Open
 * for reading blocks the caller, polling every 500 ms: it asks the device's FetchManager for a
 * priority fetch until the download state is Success and the file exists, then opens it, or
 * returns null once the state is Failed. Save runs the change acceptance on a started
 * SyncItemAsyncTask.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	internal class Music : DataItem<Music.MusicRecord>, IAudio,IScanMedia
	{
		private MediaAttributes attrs;
		private MusicList parent;

		private string downloadId;
		
		public Music(MusicList parent)
		{
			this.parent = parent;
			this.Record = new MusicRecord();
		}

		#region Implementation of IItemProvider
		#region Implementation of IMobileItemSync
		protected virtual bool OnSaveWork(AsyncTask task, object userState)
		{
			DataItemState state = this.ItemState;

			// Only Dirty or ContentChanged items have changes to accept; any other state still
			// reports success.
			if (state == DataItemState.Dirty || state == DataItemState.ContentChanged)
				AcceptChanges();
			return true;
		}

		private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
		{
			// On a successful result changes are accepted a second time, after the work step.
			if (e.Result == SyncResult.Succeed)
				AcceptChanges();
		}
		#endregion
		#endregion
		#region Implementation of IAudio

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(OnSaveWork), null, new SyncCompletedHandler(OnSaveCompleted),
				userState, callback, this);
			// The task is started before it is returned, so the caller receives work already under
			// way.
			task.Start();
			return task;
		}

	    public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
	    {
	        return null;
	    }

	    private bool  OnReadThumbnailWork(AsyncTask task, object userState)
		{
			return false;
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage,Size resolution, SyncCompletedHandler completed, object userState)
		{
			return new AsyncTask(new AsyncTaskWorkCallback(OnReadThumbnailWork), storage, completed, userState);
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}
		
		public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
		{
			// Reading goes through a ReadFileTask given the device and this item's Path.
			return new ReadFileTask(this, this.Parent.MusicManager.Device, Path, storage, completed, userState);
		    
            
		}
		public System.IO.Stream Open(FileStreamAccess access, FileOptions options)
		{
            // Any access other than Read returns null, and options are not used.
            if (FileStreamAccess.Read == access)
            {
                // The loop tests the downloadState field that DownloadLocalType exposes, so
                // another thread setting it ends the wait; each pass without a usable file repeats
                // the fetch request, so a file ready after about 1.2 s is requested about three
                // times.
                while (downloadState != DownloadStateType.Failed)
                {
                    if (this.DownloadLocalType == DownloadStateType.Success && File.Exists(this.Path))
                    {
                        return File.OpenRead(this.Path);
                    }
                    else
                    {
                        this.Parent.MusicManager.Device.FetchManager.AddPriorityFetchFile(this);
                        Thread.Sleep(500);
                    }
                }
                return null;
            }
            return null;
        }
		#endregion

		#region Implementation of IMetaInfo
		public double Duration
		{
			get
			{
				return 0;
			}
		}

		public string MimeType
		{
			get { return this.Record.mimeType; }
		}

		public string Artist
		{
			get
			{
				return Record.artist;
			}
			set
			{
				Record.artist = value;
			}
		}

		public string Album
		{
			get
			{
				return Record.album;
			}
			set
			{
				Record.album = value;
			}
		}

		public string Genre
		{
			get
			{
				return Record.genre;
			}
			set
			{
				Record.genre = value;
			}
		}

		public int Year
		{
			get
			{
				return Record.year;
			}
			set
			{
				Record.year = value;
			}
		}
		#endregion
		#region Implementation of IEntrie
		public string Title
		{
			get
			{
				return Record.title;
			}
			set
			{
				Record.title = value;
			}
		}

		public string FileName
		{
			get
			{
				return Record.filename;
			}
			set
			{
				Record.filename = value;
				// Setting FileName also derives Extension and overwrites Title: "song.mp3" gives "
				// mp3" once the dot is replaced, "mp3" after TrimStart, and title "song".
				Record.extension = System.IO.Path.GetExtension(Record.filename).Replace('.', ' ').TrimStart();
				Record.title = System.IO.Path.GetFileNameWithoutExtension(Record.filename);
			}
		}

		public string Path
		{
			get
			{
				return Record.path;
			}
			set
			{
				Record.path = value;
			}
		}

		public string Extension
		{
			get
			{
				return Record.extension;
			}
		}

		public long Size
		{
			get
			{
				return Record.fileSize;
			}
			set
			{
				Record.fileSize = value;
			}
		}

		public DateTime AddedTime
		{
			get
			{
				return Record.addedTime;
			}
		}

		public DateTime ModifiedTime
		{
			get
			{
				return Record.modifiedTime;
			}
		}
		#endregion

		#region IMedia Members

		public StoreMedium StoreMedium
		{
			get { return Record.storeMedium; }
		}

		public MediaType MediaType
		{
			get { return Record.type; }
		}

		public MediaAttributes Attributes
		{
			get { return attrs; }
		}

		public MediaCategoryType Category
		{
			get { return Record.category; }
		}
		#endregion

        /// <summary>
        /// Id is the download id string set by MusicList, not MusicRecord.id; the
        /// IObjectIdKeyDataItem Id below returns the same string.
        /// </summary>
        public string Id
        {
            get
            {
                return this.downloadId;
            }
            set
            {
                this.downloadId = value;
            }

        }

        object ZALRELIN.Device.IObjectIdKeyDataItem.Id
        {
            get { return this.Id; }
        }


        public class MusicRecord : DataRecord
		{
			public long id;
			public string title;
			public string filename;
			public string extension;
			public string path;
			public double duration;
			public long fileSize;
			public DateTime addedTime;
			public DateTime modifiedTime;

			public string album;
			public string artist;
			public string genre;
			public int year;

			/// <summary>
			/// These defaults mark a scanned item as an audio file stored on the device in the
			/// MyMusic category.
			/// </summary>
			public string mimeType = string.Empty;
            public ZALRELIN.Device.StoreMedium storeMedium = ZALRELIN.Device.StoreMedium.DeviceStore;
            public ZALRELIN.Device.MediaType type = MediaType.AudioFile;
            public ZALRELIN.Device.MediaCategoryType category = MediaCategoryType.MyMusic;

			public MusicRecord()
			{
			}

			/// <summary>
			/// For a path ending in "song.mp3" this sets title "song", filename "song.mp3" and
			/// extension "mp3", with id taken as given.
			/// </summary>
			public MusicRecord(string path, long id)
			{
				this.id = id;
				this.title = System.IO.Path.GetFileNameWithoutExtension(path);
				this.path = path;
				this.filename = System.IO.Path.GetFileName(path);
				this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
			}
		}

        public MusicManager MusicManager
        {
            get
            {
                // The manager is reached through the parent list, so a null parent makes this
                // throw NullReferenceException.
                return parent.MusicManager;
            }
        }

        public MusicList Parent
        {
            get
            {
                return parent;
            }
            internal set
            {
                this.parent = value;
            }
        }

        public FileValidLevel FileValid { get; internal set; }

        public bool IsDeleted { get; internal set; }

        private Recovery.DownloadStateType downloadState;
        public Recovery.DownloadStateType DownloadLocalType
        {
            get
            {
                return this.downloadState;
            }
            set
            {
                this.downloadState = value;
            }
        }

    }
}
