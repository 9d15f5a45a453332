/*
 * Models one recovered picture on the device: a record holding the name, path, size and media
 * type, plus in-memory folder link, attributes and download state. PhotoList.Add fills it from a
 * scan result, and the download state is set from outside through DownloadLocalType. Reading
 * content waits for the local copy. Open does it on the caller's thread, asking the device's fetch
 * manager for the file every 500 ms. GetThumbnail hands the waiting to a ThumbnailTask, and Get
 * passes the path to a ReadFileTask. Save runs an async task that accepts pending changes.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using System.Security.Cryptography;
using System.Drawing;
using System.Threading;
using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Android;
namespace ZALRELIN.Device.Android.Broken
{
	class Photo : DataItem<Photo.PhotoRecord>, IPhoto, Recovery.IScanMedia
	{
		
		public class PhotoRecord : DataRecord
		{
			public int id;
			public string name;
			
			public string filename;
			public string extension;
			public string path;
			public long filesize;
			
			/// <summary>
			/// Stays DateTime.MinValue unless something outside Photo sets it; ModifiedTime returns
			/// it unchanged.
			/// </summary>
			public DateTime modifiedTime = DateTime.MinValue;
			public DateTime addedTime;
			public PhotoOrientation orientation = PhotoOrientation.Rotate90;
			
			public PhotoType photoType;
			
			public StoreMedium storeMedium = StoreMedium.Disk;
			public MediaType type = MediaType.Picture;
			public string mimetype = "";
		}
		
		PhotoFolder folder;
		/// <summary>
		/// Starts at the enum's zero value; ResetNewAdded is the only code here that changes it,
		/// and it only ever clears Takeable.
		/// </summary>
		MediaAttributes attrs;
        PhotoType photoType;
        /// <summary>
        /// Backing store for Id. PhotoList.Add copies the scan media's id into it, and
        /// PhotoList.Find matches against it.
        /// </summary>
        private string downloadId;
        /// <summary>
        /// Open and ThumbnailTask both poll this value. Success, together with an existing file,
        /// ends their wait, and Failed makes them give up.
        /// </summary>
        private DownloadStateType downloadState;

        /// <summary>
        /// The photo type passed here is kept in its own field and is not written into
        /// Record.photoType.
        /// </summary>
        public Photo(PhotoFolder folder, PhotoType photoType)
		{
            this.photoType = photoType;
			this.folder = folder;
			Record = new PhotoRecord();
		}
		#region IFileMedia Members

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
            // Only read access is served; any other access value returns null at once.
            if (FileStreamAccess.Read == access)
            {
                // While the file is missing or not yet marked Success, each pass queues a priority
                // fetch and sleeps 500 ms, so the caller's thread blocks for the whole wait. When
                // the state becomes Failed the loop ends and null is returned.
                while (this.downloadState != DownloadStateType.Failed)
                {
                    if (File.Exists(this.Path) && this.DownloadLocalType == DownloadStateType.Success)
                    {
                        return File.OpenRead(this.Path);
                    }
                    else
                    {
                        this.folder.PhotoManager.Device.FetchManager.AddPriorityFetchFile(this);
                        Thread.Sleep(500);
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
		}

		public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
            return null;
		}

		public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
		{
            // The path handed to the task is the local copy under the device's scan save path, as
            // built by PhotoList.Add.
            return new ReadFileTask(this, this.folder.PhotoManager.Device, this.Path, storage, completed, userState);
		}

		public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
            // The returned task waits for the download itself before reading the file, so callers
            // get a task at once even while the file is absent.
            return new ThumbnailTask(this, this.folder.PhotoManager.Device, this.Path, storage, resolution, completed, userState);
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
            throw new NotSupportedException();
		}
		#endregion
        #region private members

        internal void ResetNewAdded()
        {
            // Clears only the Takeable bit and leaves every other attribute bit as it was.
            this.attrs &= ~MediaAttributes.Takeable;
        }
        #endregion
        #region ISaveable Members
        /// <summary>
        /// Runs as the work step of the save task. A Modified item has its changes accepted, any
        /// other state is left alone, and the step always reports success.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState state = this.ItemState;

            if (state == DataItemState.Modified)
                AcceptChanges();

            return true;
        }
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            // On a Succeeded result, changes are accepted again, whatever state the item had when
            // OnSaveWork ran.
            if (e.Result == SyncResult.Succeeded)
            {
                AcceptChanges();
            }
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            // OnSaveWork is the work step and OnSaveCompleted the completion step; the task is
            // started before it is returned.
            var task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
            task.Start();
            return task;
        }
        #endregion
		#region IRawItem Members

		/// <summary>
		/// 文件夹对象
		/// </summary>
		public PhotoFolder Parent
		{
			get
			{
				return folder;
			}
			internal set
			{
				folder = value;
			}
		}

		/// <summary>
		/// 文件夹管理对象
		/// </summary>
		public PhotoManager PhotoManager
		{
			get
			{
				// Null while the photo has no folder, so callers must check before reaching for
				// the device.
				if (folder != null)
					return folder.PhotoManager;
				else
					return null;
			}
		}
		#endregion
		#region IObjectIdKeyDataItem Members

		object ZALRELIN.Device.IObjectIdKeyDataItem.Id
		{
			get { return this.Id; }
		}
        /// <summary>
        /// ID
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
		#endregion

		#region ITitledObject Members
        /// <summary>
        /// Title
        /// </summary>
		public string Title
		{
			get
			{
				return Record.name;	
			}
			set
			{
				Record.name = value;
			}
		}

		#endregion

		#region IPhotoItem Members

		/// <summary>
		/// 文件名
		/// </summary>
		public string FileName
		{
			get { return Record.filename; }
			set
			{
				Record.filename = value;
				// The leading dot becomes a space that TrimStart removes: "IMG_01.JPG" gives
				// ".JPG", then " JPG", then "JPG". A name with no dot gives "". A null name makes
				// GetExtension return null, and Replace then throws.
				this.Record.extension = System.IO.Path.GetExtension(this.Record.filename).Replace('.', ' ').TrimStart();
				// Setting FileName also renames the title: "IMG_01.JPG" gives the title "IMG_01".
				this.Title = System.IO.Path.GetFileNameWithoutExtension(value);
			}
		}
        //扩展名
		public string Extension
		{
            get { return Record.extension; }
		}
        //本地路径
		public string Path
		{
			get { return Record.path; }
			set { Record.path = value; }
		}
        //文件大小
		public long Size
		{
			get { return Record.filesize; }
			set { Record.filesize = value; }
		}
        //添加时间
		public DateTime AddedTime
		{
			get { return Record.addedTime; }
		}
        //修改时间
		public DateTime ModifiedTime
		{
			get { return Record.modifiedTime; }
		}
        //图片方向
		public PhotoOrientation Orientation
		{
			// Always Unspecified, whatever the record holds.
			get { return PhotoOrientation.Unspecified; }
		}
        //所属图库类型
        public PhotoType PhotoType
        {
            get { return this.photoType; }
        }
        //所属文件夹Id
		public string FolderId
		{
			// Parent is used without a null check, so reading this on a photo with no folder
			// throws NullReferenceException.
			get { return this.Parent.Id; }
		}
        //存储地点
		public StoreMedium StoreMedium
		{
			get { return Record.storeMedium; }
		}
        //媒体类型
		public MediaType MediaType
		{
			get { return Record.type; }
		}
        //资料类型
		public string MimeType
		{
			get { return Record.mimetype; }
		}
        //资料属性
		public MediaAttributes Attributes
		{
			get { return this.attrs; }
		}
		public MediaCategoryType Category
		{
			get
			{
				// Only Video maps to the video category; every other media type, including the
				// default Picture, counts as a picture.
				if( this.MediaType == MediaType.Video )
					return MediaCategoryType.Video;
				else
					return MediaCategoryType.Picture;
			}
		}
		public double Longitude
		{
			// Location is not tracked, so both coordinates read as zero.
			get { return 0; }
		}
		public double Latitude
		{
			get { return 0; }
		}

		public System.Drawing.Size Resolution
		{
			get
			{
				// Resolution is not read from the file and is always reported as 0 by 0.
				return new Size(0, 0);
			}
		}
        /// <summary>
        /// 文件的有效性
        /// </summary>
        public FileValidLevel FileValid
        {
            get;
            internal set;
        }
        /// <summary>
        /// 记录是否被删除
        /// </summary>
        public bool IsDeleted
        {
            get;
            internal set;
        }
        /// <summary>
        /// 图片下载状态
        /// </summary>
        public DownloadStateType DownloadLocalType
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
		#endregion
	}
}
