/*
 * Represents one video file on an Android device as a data item: a VideoRecord holds the file's
 * name, path, size, times and media fields, and the Video wrapper exposes them through properties
 * and the device media interfaces. Reads and thumbnails go through tasks built from the owning
 * folder's device and the record path. Open waits in a polling loop for the device's fetch manager
 * to bring the file down locally. Save runs an async task whose work and completion callbacks
 * accept pending changes, and the download state shared by Open and DownloadLocalType decides when
 * a local read can start.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;

using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken {
    internal class Video : ZALRELIN.Device.DataItem<Video.VideoRecord>, IVideo, IObjectIdKeyDataItem, IScanMedia {

        /// <summary>
        /// Plain field container for one video. Fields not set by the path constructor keep their
        /// defaults: an empty MIME type, the Iternel store medium and the Video type and category.
        /// </summary>
        internal class VideoRecord : DataRecord {
            public Size Resolution;
            public long id;
            public string title;
            public String filename;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string mimeType = string.Empty;

            public StoreMedium storeMedium = StoreMedium.Iternel;
            public MediaType type = MediaType.Video;
            public MediaCategoryType category = MediaCategoryType.Video;
            //Music
            public string album;
            public string artist;
            public string genre;
            public int year;

            public VideoRecord() {
            }
            /// <summary>
            /// Derives the name fields from path and the size and times from the local file. For
            /// "clip.part1.mp4" the title is "clip.part1", the file name "clip.part1.mp4" and the
            /// extension "mp4", since GetExtension keeps only the part after the last dot and
            /// TrimStart removes that dot.
            /// </summary>
            public VideoRecord(string path, long id) {
                this.id = id;
                this.title = System.IO.Path.GetFileNameWithoutExtension(path);
                this.path = path;
                this.filename = System.IO.Path.GetFileName(path);
                this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                // The path must name an existing local file, because FileInfo.Length throws
                // FileNotFoundException otherwise, so no record can be built for a missing file.
                FileInfo file = new FileInfo(path);
                this.fileSize = file.Length;
                this.addedTime = file.CreationTime;
                this.modifiedTime = file.LastWriteTime;
            }
        }

        private VideoFolder folder;
        private ZALRELIN.Device.MediaAttributes attrs;
        private string downloadId;
        private Recovery.DownloadStateType downloadState;
        public Video(VideoFolder folder) {
            this.folder = folder;
            this.Record = new VideoRecord();
        }

        #region DataItem<VideoRecord>
        /// <summary>
        /// Work step of the task built in Save. Only a deleted item has its changes accepted here;
        /// for other states nothing is written and the step still reports success.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState) {
            DataItemState state = this.ItemState;
            if (state == DataItemState.Deleted) {
                this.AcceptChanges();
            }
            return true;

        }

        /// <summary>
        /// Completion callback of the same task. Pending changes are accepted only on a Success
        /// result; any other result leaves the item's state as it was.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e) {
            if (e.Result == SyncResult.Success) {
                this.AcceptChanges();
            }
        }
        #endregion
        #region IVideo

        /// <summary>
        /// Wires OnSaveWork as the work and OnSaveCompleted as the completion handler, passes along
        /// the caller's callback and this item, and starts the task before returning it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
            SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.OnSaveWork), null, new SyncCompletedHandler(this.OnSaveCompleted), userState, callback, this);
            task.Start();
            return task;
        }

        /// <summary>
        /// Nothing is sent to the device here, and callers get null instead of a task.
        /// </summary>
        public IAsyncTask Put(IFileProvider stream, SyncCompletedHandler completed, object userState) {
            return null;
        }

        /// <summary>
        /// The thumbnail task gets the device of the folder's owner and the record path. It is
        /// returned without Start being called here, unlike the task in Save.
        /// </summary>
        public IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState) {
            return new ThumbnailTask(this, folder.Owner.Device, this.Path, storage, resolution, completed, userState);
        }

        public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState) {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState) {
            return new ReadFileTask(this, folder.Owner.Device, this.Path, storage, completed, userState);
        }

        /// <summary>
        /// Only read access yields a stream. Every 500 ms the loop checks whether the download
        /// state is Success and the file exists at Path; if not, it queues this video again as a
        /// priority fetch and sleeps. It returns null only once DownloadLocalType is Failed, so the
        /// calling thread blocks until then or until the file appears.
        /// </summary>
        public Stream Open(FileStreamAccess access, FileOptions options) {
            if (access == FileStreamAccess.Read) {
                while (this.downloadState != DownloadStateType.Failed) {

                    if (this.DownloadLocalType == DownloadStateType.Success && File.Exists(this.Path)) {
                        return File.OpenRead(this.Path);
                    }
                    // Called on every pass, so the fetch manager receives this same video again
                    // each time the file is still not ready.
                    folder.Owner.Device.FetchManager.AddPriorityFetchFile(this);
                    Thread.Sleep(500);
                }
                return null;

            }
            else {
                // Any non-read access gets null without the file being touched.
                return null;
            }
        }

        #endregion IVideo

        #region IPlayableMedia
        /// <summary>
        /// Returns an empty 0 by 0 size on each call; the record's Resolution field is not read.
        /// </summary>
        public Size Resolution {
            get {
                return new Size(0, 0);
            }

        }

        /// <summary>
        /// Always 0.
        /// </summary>
        public double Duration { get {
                return 0;
            } }

        #endregion
        #region IBaseMedia
        public string MimeType {
            get {

                return this.Record.mimeType;
            }
        }

        #endregion IBaseMedia
        #region IAlbumMedia properties
        public string Artist {
            get {
                return this.Record.artist;
            }
            set {
                this.Record.artist = value;
            }
        }

        public string Album {
            get {
                return this.Record.album;
            }
            set {
                this.Record.album = value;
            }
        }

        public string Genre {
            get {
                return this.Record.genre;
            }
            set {
                this.Record.genre = value;
            }
        }

        public int Year {
            get {
                return this.Record.year;
            }
            set {
                this.Record.year = value;
            }
        }

        #endregion IAlbumMedia properties
        #region IRenamableTitledObject Members

        public string Title {
            get {
                return this.Record.title;
            }
            set {
                this.Record.title = value;
            }
        }
        /// <summary>
        /// PC上的文件名
        /// </summary>
        public string FileName {
            get {
                return this.Record.filename;
            }
            set {
                this.Record.filename = value;
                // For "movie.mkv", GetExtension gives ".mkv", Replace turns the dot into a space
                // and TrimStart drops it, which leaves "mkv"; the title becomes "movie". A name
                // without an extension leaves Extension empty and Title equal to the whole name.
                this.Record.extension = System.IO.Path.GetExtension(this.Record.filename).Replace('.', ' ').TrimStart();
                this.Record.title = System.IO.Path.GetFileNameWithoutExtension(this.Record.filename);
            }
        }
        /// <summary>
        /// 手机上的路径
        /// </summary>
        public string Path {
            get {
                return this.Record.path;
            }
            set {
                this.Record.path = value;
            }
        }
        /// <summary>
        /// 扩展名
        /// </summary>
        public string Extension {
            get {
                return this.Record.extension;
            }
        }

        /// <summary>
        /// Settable on its own, so it can differ from the length read from the file in the record
        /// constructor.
        /// </summary>
        public long Size {
            get {
                return this.Record.fileSize;
            }
            set {
                this.Record.fileSize = value;
            }
        }
        public DateTime AddedTime { get { return this.Record.addedTime; } }
        public DateTime ModifiedTime { get { return this.Record.modifiedTime; } }


        public StoreMedium StoreMedium {
            get { return this.Record.storeMedium; }
        }

        public MediaType MediaType {
            get { return this.Record.type; }
        }

        public ZALRELIN.Device.MediaAttributes Attributes {
            get { return attrs; }
        }

        public MediaCategoryType Category {
            get { return this.Record.category; }
        }
        #endregion
        /// <summary>
        /// Backed by downloadId, not by the record's numeric id. The object-keyed Id below returns
        /// this same string.
        /// </summary>
        public string Id { get { return this.downloadId; } set { downloadId = value; } }

        #region IObjectIdKeyDataItem Member
        Object IObjectIdKeyDataItem.Id { get { return this.Id; } }
        #endregion

        public Broken.Recovery.FileValidLevel FileValid { get; internal set; }

        /// <summary>
        /// Shares downloadState with Open, whose wait loop ends when this becomes Failed, or
        /// Success with the file present.
        /// </summary>
        public Broken.Recovery.DownloadStateType DownloadLocalType {
            get {
                return this.downloadState;
            }
            set {
                this.downloadState = value;
            }
        }

        public bool IsDeleted { get; internal set; }
    }
}
