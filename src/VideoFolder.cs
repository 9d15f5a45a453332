/*
 * Represents one video folder as a data item. Its record holds only a numeric Id, and the folder
 * owns a VideoList of its videos. AcceptChanges cascades from the folder to that list. Save runs
 * OnSaveWork in a SyncItemAsyncTask: an edited folder is accepted during the work, and again when
 * the task completes with Success. Title is derived from Path, and assigning it has no effect.
 */
using System.IO;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Broken
{
	internal class VideoFolder: DataItem<VideoFolder.VideoFolderRecord>, IVideoFolder
  {
		VideoManager owner;
		VideoList list;
		string path;

		internal class VideoFolderRecord : DataRecord
		{
			public long Id { get; set; }
			
			public VideoFolderRecord()
				: base()
			{ }
		}

		/// <summary>
		/// A folder created by path gets record Id 0 and the given category; Kind keeps its
		/// default.
		/// </summary>
		public VideoFolder(VideoManager owner, string path, MediaFolderCategory category)
		{
			this.owner = owner;
			this.list = new VideoList(this);
			this.Record.Id = 0;
			this.Category = category;
			this.path = path;
		}

		/// <summary>
		/// This form sets neither path nor Category, so Path is null and Title returns null.
		/// </summary>
		public VideoFolder(VideoManager owner, VideoFolderRecord record)
		{
			this.owner = owner;
			this.list = new VideoList(this);
			this.Record = record;
		}

		#region members
		/// <summary>
		/// Accepting the folder also accepts every pending change in its video list.
		/// </summary>
		public override void AcceptChanges()
		{
			base.AcceptChanges();
			this.list.AcceptChanges();
		}

		public VideoManager Owner
		{
			get { return this.owner; }
		}
		#endregion

		#region properties
		IVideoList IVideoFolder.Items
		{
			get { return list; }
		}

		public VideoList Items
		{
			get { return list; }
		}
		#endregion

		#region IObjectIdKeyDataItem Members

		public object Id
		{
			get {
				return Record.Id;
			}
		}

		#endregion

		#region IThumbnailMedia Members

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		#region IMediaFolder Members

		public MediaFolderCategory Category { get; set; }

		public MediaFolderKind Kind { get; set; }

		public string Path { get { return path; } }

		public MediaAttributes Attributes { get { return MediaAttributes.None; } }

		#endregion

		#region Save/Load

		/// <summary>
		/// Only an item in the Edit state is accepted; the work reports true in all cases.
		/// </summary>
		protected virtual bool OnSaveWork(AsyncTask task, object userState)
		{
			DataItemState state = base.ItemState;
			if (state == DataItemState.Edit)
			{
				this.AcceptChanges();
			}
			return true;
		}

		private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
		{
			if (e.Result == SyncResult.Success)
			{
				this.AcceptChanges();
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			// The task is started before it is returned, so callers receive a task that is already
			// running.
			SyncItemAsyncTask task = new SyncItemAsyncTask(this.OnSaveWork, null, this.OnSaveCompleted, userState, callback, this);
			task.Start();
			return task;
		}

		#endregion

		public string Title
		{
			// The last segment of Path, for example "D:\Scan\Video" gives "Video".
			get { return System.IO.Path.GetFileName(this.Path); }
			set
			{
			}
		}
  }
}
