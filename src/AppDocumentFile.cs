/*
 * Represents one recovered file under an app entry, mapping the file-media and scan properties
 * onto a backing record plus a few local fields. A file is built either from a device-relative
 * path or from a ScanMedia scan result, and the scan form also works out where the file will be
 * saved on the computer. Reading goes through that local copy: Open waits for the device's
 * FetchManager to download the file and set DownloadLocalType, and Get hands LocalPath to a
 * ReadFileTask. Writing, thumbnails and saving are not offered.
 */
using System;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Broken.Recovery;
using IO = System.IO;

namespace ZALRELIN.Device.Android.Broken
{
    internal class AppDocumentFile : DataItem<BaseAppDocumentFileRecord>, IAppDocumentFile, IScanMedia
    {
        AppDocumentItem owner;
        /// <summary>
        /// rom中文件实际所在电脑中的路径
        /// </summary>
        string localPath;
        /// <summary>
        /// Scan identifier taken from ScanMedia.Id. It is exposed as Id and also names the local
        /// copy.
        /// </summary>
        string downloadId;

        /// <summary>
        /// Backing value of DownloadLocalType. Open polls it, so the download side must move it to
        /// Success or Failed for Open to return.
        /// </summary>
        DownloadStateType downloadState;
        /// <summary>
        /// 创建一个AppDocumentFile文件信息。
        /// </summary>
        /// <param name="owner">所属App对象</param>
        /// <param name="path">文件路径，此文件相对所属App目录的相对路径</param>
        /// <param name="localPath">rom文件实际存放电脑中的路径</param>
        public AppDocumentFile(AppDocumentItem owner, string path, string localPath = "")
        {
            this.owner = owner;
            this.localPath = localPath;
            // Path is set first. Title, FileName and Extension are then derived from the same path
            // with the UnixPath helpers, and the extension picks both MediaType and MimeType.
            Path = path;
            Title = IO.UnixPath.GetFileNameWithoutExtension(path);
            FileName = IO.UnixPath.GetFileName(path);
            string ext = Extension = IO.UnixPath.GetExtensionWithoutDot(path);
            this.MediaType = MediaTypeHelper.MediaTypeByExtension(ext);
            MimeType = Common.MimeTypes.MimeTypeByExtension(ext);
        }
		/// <summary>
		/// Builds the entry from a scan result, writing most fields straight into the record. owner
		/// must be assigned first because the local path is reached through Owner.Owner.Device.
		/// </summary>
		public AppDocumentFile(AppDocumentItem owner, ScanMedia media)
		{
			this.owner = owner;
			Record.FileName = media.FileName;
			Record.Path = media.DeviceFilePath;
			Record.FileSize = media.Size;
			// The extension comes from media.FileName rather than DeviceFilePath, so the type
			// lookups follow the file's own name.
			string ext = Extension = IO.UnixPath.GetExtensionWithoutDot(media.FileName);
			this.MediaType = MediaTypeHelper.MediaTypeByExtension(ext);
			MimeType = Common.MimeTypes.MimeTypeByExtension(ext);
			downloadId = media.Id;
			Record.Title = IO.UnixPath.GetFileNameWithoutExtension(media.FileName);
			// The local copy sits in the device's ScanSavePath, named after the scan id with its
			// extension dropped. For example, Id "a1.bin" with ScanSavePath "C:\scan" gives
			// "C:\scan\a1".
			localPath = IO.Path.Combine(Owner.Owner.Device.ScanSavePath, IO.Path.GetFileNameWithoutExtension(media.Id));
			IsDeleted = media.IsDeleted;
			FileValid = media.FileValid;

		}
		/// <summary>
		/// rom文件实际存放电脑中的路径
		/// </summary>
		public string LocalPath { get { return this.localPath; } }


		#region IFileObject 成员

        /// <summary>
        /// 优先从手机下载文件到本地路径LocalPath，若文件存在则直接通过文件流返回，若下载失败则返回Null
        /// </summary>
		public IO.Stream Open(FileStreamAccess mode, IO.FileOptions options)
		{
			// Polls every 500 ms. A pass returns a read-only FileStream once DownloadLocalType is
			// Success and the file exists on disk; otherwise it submits this file again through
			// AddPriorityFetchFile. The loop ends with null only when DownloadLocalType becomes
			// Failed, so the calling thread blocks until the fetch side sets one of those two
			// states.
			while (DownloadLocalType != DownloadStateType.Failed)
			{
				if(DownloadLocalType == DownloadStateType.Success && IO.File.Exists(LocalPath))
				{
                    return IO.File.OpenRead(LocalPath);
				}
				this.Owner.Owner.Device.FetchManager.AddPriorityFetchFile(this);
                System.Threading.Thread.Sleep(500);
			}
            return null;

		}

        /// <summary>
        /// Builds a ReadFileTask from this file, the owning device and LocalPath. Put and the
        /// thumbnail members instead return null or throw.
        /// </summary>
        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return new ReadFileTask(this, Owner.Owner.Device, this.LocalPath, storage, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IThumbnailMedia 成员

        /// <summary>
        /// Returning null here, while SetThumbnail throws, means a reader gets no thumbnail rather
        /// than an exception.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IMobileItemSync 成员

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IAppDocumentFile 成员

        /// <summary>
        /// The explicit and public Owner both return the AppDocumentItem passed to the constructor.
        /// </summary>
        IAppDocumentItem IAppDocumentFile.Owner
        {
            get { return owner; }
        }

        public AppDocumentItem Owner
        {
            get { return owner; }
        }

        #endregion

        #region IFileMedia 成员
        public MediaAttributes Attributes
        {
            get { return MediaAttributes.None; }
        }

        /// <summary>
        /// These properties pass straight through to the backing record. StoreMedium is read-only
        /// and is not set anywhere in this class.
        /// </summary>
        public long Size
        {
            get { return Record.FileSize; }
            set { Record.FileSize = value; }
        }

        public string FileName
        {
            get { return Record.FileName; }
            set { Record.FileName = value; }
        }

        public string Path
        {
            get { return Record.Path; }
            set { Record.Path = value; }
        }

        public string Extension
        {
            get { return Record.Extension; }
            set { Record.Extension = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
        }

        public string MimeType
        {
            get { return Record.MimeType; }
            set { Record.MimeType = value; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
            set { Record.MediaType = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }
        #endregion

        #region IScanMediaProperty 成员
        /// <summary>
        /// Id is the field the scan constructor fills from media.Id; setting it later does not
        /// recompute LocalPath.
        /// </summary>
        public string Id
        {
            get
            {
                return downloadId;
            }
            set
            {
                downloadId = value;
            }
        }
        /// <summary>
        /// Copied from the scan result; the path constructor leaves both at their defaults.
        /// </summary>
        public FileValidLevel FileValid { get; internal set; }

        public bool IsDeleted { get; internal set; }

        public DownloadStateType DownloadLocalType
        {
            get
            {
                return downloadState;
            }
            set
            {
                downloadState = value;
            }
        }
        #endregion
    }
}
