/*
 * Keeps the photo folders of one PhotoManager and finds them by path or by category. Add returns
 * the already listed folder when the path matches, so that route never adds a second folder for
 * the same path. CameraFolder and LibraryFolder return the first folder of their category, or
 * null. RecoveryFolder collects the scanned media.
 */
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
	{
		#region construct
		internal PhotoFolderList(PhotoManager owner)
		{
			this.owner = owner;
		}
		#endregion
		#region IPhotoFolderList Members

		public IPhotoFolder Add(string path, MediaFolderCategory category)
		{
			// When a folder with this path exists, it is returned unchanged and the category
			// argument is ignored.
			PhotoFolder folder = Find(path);
			if (folder == null)
			{
				// New folders get ReadOnly, Folder, Takeable and Trial, plus the Takeable bit that
				// the constructor always adds.
				folder = new PhotoFolder(this.owner,path, category, MediaAttributes.ReadOnly | MediaAttributes.Folder | MediaAttributes.Takeable | MediaAttributes.Trial);
				Add(folder);
				// The list's changes are accepted right after the add.
				base.AcceptChanges();
			}
			return folder;
		}

		/// <summary>
		/// Camera文件夹
		/// </summary>
		public PhotoFolder CameraFolder
		{
			get
			{
				foreach (PhotoFolder folder in this)
				{
					if (folder.Category == MediaFolderCategory.Camera)
						return folder;
				}
				return null;
			}
		}

        /// <summary>
        /// This is created lazily on first access, placed at the device's scan save path, and added
        /// to the list. Later calls return the same instance while the list still holds it.
        /// </summary>
        public PhotoFolder RecoveryFolder
        {
            get
            {
                if (this.recoveryFolder == null || !this.Contains(this.recoveryFolder))
                {
                    this.recoveryFolder = new PhotoFolder(this.owner, this.owner.Device.ScanSavePath, MediaFolderCategory.Backup, MediaAttributes.None);
                    this.ListAdd(this.recoveryFolder);
                    this.recoveryFolder.AcceptChanges();
                }
                return this.recoveryFolder;
            }
        }
		IPhotoFolder IPhotoFolderList.CameraFolder
		{
			get 
			{ 
				return this.CameraFolder;
			}
		}

		/// <summary>
		/// Library文件夹
		/// </summary>
		public PhotoFolder LibraryFolder
		{
			get
			{
				foreach (PhotoFolder folder in this)
				{
					if (folder.Category == MediaFolderCategory.Library)
						return folder;
				}
				return null;
			}
		}

		public PhotoFolder Find(string path)
		{
			foreach (PhotoFolder folder in this)
			{
                // Paths match without regard to case, so "/sdcard/DCIM" finds a folder stored as
                // "/SDCARD/dcim".
                if (string.Compare(folder.Path, path, true) == 0)
					return folder;
			}
			return null;
		}

		IPhotoFolder IPhotoFolderList.Find(string path)
		{
			return Find(path);
		}
		#endregion
		#region private members
		private PhotoManager owner;
        private PhotoFolder recoveryFolder;
		#endregion

	}
}
