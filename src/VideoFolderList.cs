using System;

namespace ZALRELIN.Device.Android.Broken
{
	/// <summary>
	/// Folder list of the video manager; folders are found by path, ignoring case.
	/// </summary>
	internal class VideoFolderList: DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
	{
		VideoManager owner;
		VideoFolder recoveryFolder;

		public VideoFolderList(VideoManager owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Returns the existing folder for this path, or adds and accepts a new one so it is not a
		/// pending change.
		/// </summary>
		public IVideoFolder Add(string path, MediaFolderCategory category)
		{
			VideoFolder folder = (VideoFolder)this.Find(path);
			if (folder == null)
			{
				folder = new VideoFolder(owner, path, category);
				this.Add(folder);
				AcceptChanges();
			}
			return folder;
		}

		public IVideoFolder Find(string path)
		{
			foreach (IVideoFolder folder in this)
			{
				if (string.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
					return folder;
			}
			return null;
		}

		public VideoFolder Find(MediaFolderCategory category)
		{
			foreach (VideoFolder folder in this)
			{
				if (folder.Category == category)
					return folder;
			}
			return null;
		}

		#region IVideoFolderList Members

		public IVideoFolder CameraFolder
		{
			get { return null;
			}
		}


		#endregion

		/// <summary>
		/// The recovery folder is created on first use, and again once the list has been cleared,
		/// pointing at the device's scan save path, and added without being marked as a change.
		/// </summary>
		public VideoFolder RecoveryFolder
		{
			get
			{
				if (this.recoveryFolder == null || !this.Contains(this.recoveryFolder))
				{
					this.recoveryFolder = new VideoFolder(this.owner, this.owner.Device.ScanSavePath, MediaFolderCategory.Recovery);
					this.ListAdd(this.recoveryFolder);
					this.recoveryFolder.AcceptChanges();
				}
				return this.recoveryFolder;
			}
		}
	}
}
