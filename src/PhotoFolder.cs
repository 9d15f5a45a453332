/*
 * Models one photo folder on the device, identified by its path. It owns a PhotoList of its photos
 * and listens to that list's ItemChanged event, so adding, inserting or removing a photo marks an
 * unchanged folder as Modified. Save then runs an async task that accepts those changes. Every
 * folder starts with the Takeable attribute, which stays until ResetNewAdded clears it. The title
 * comes from the path, and thumbnails are not supported.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using System.ComponentModel;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	class PhotoFolder : DataItem<PhotoFolder.FolderRecord>, IPhotoFolder
	{
		#region FolderRecord
		public class FolderRecord : DataRecord
		{
			public int id;
			public string title;
			public MediaFolderCategory category;
			
			public FolderRecord(){}
			
			/// <summary>
			/// Fills all three record fields in one call.
			/// </summary>
			public void From(int id, string title, MediaFolderCategory category)
			{
				this.id = id;
				this.title = title;
                this.category = category;
			}
		}
		#endregion

		#region construct
		internal PhotoFolder(PhotoManager owner,string path, MediaFolderCategory category, MediaAttributes attributes)
		{
			this.owner = owner;
			this.path = path;
            this.category = category;
			// The list gets a back reference to this folder, which its Add uses as the new photos'
			// parent and to reach the device's scan save path.
			this.photos = new PhotoList(this);
			((DataItemListInternal)this.photos).ItemChanged += new DataItemChangeEventHandler(photos_ItemChanged);
            // Takeable is added whatever the caller passed, so a folder built with
            // MediaAttributes.None still starts with Takeable set.
            this.attributes = attributes | MediaAttributes.Takeable;
		}
        private PhotoList photos;
        private PhotoManager owner;
        private MediaAttributes attributes;
        private MediaFolderCategory category;
        private string path = "";
        private string title = "";
        internal void Assign(int id)
        {
        }
		#endregion

        #region private members
        /// <summary>
        /// 照片发生变化
        /// </summary>
        void photos_ItemChanged(object sender, DataItemChangeEventArgs e)
        {
            DataItemAction action = e.Action;

            // Only membership changes count; an edit to a photo itself does not mark the folder.
            if (action == DataItemAction.Add ||
                action == DataItemAction.Remove ||
                action == DataItemAction.Insert)
            {
                // A folder that is already Added or Modified keeps its state, so a new folder is
                // not turned into Modified.
                if (this.ItemState == DataItemState.Normal)
                    SetModified();
            }
        }

        /// <summary>
        /// 复位最新加入记录
        /// </summary>
        internal void ResetNewAdded()
        {
            this.attributes &= ~MediaAttributes.Takeable;
        }
        #endregion

		#region IMediaFolder Members

		public PhotoManager PhotoManager
		{
			get { return this.owner; }
		}

		public MediaFolderCategory Category
		{
			get { return this.category; }
		}

		public MediaFolderKind Kind
		{
			get { return MediaFolderKind.Store; }
		}

		public MediaAttributes Attributes
		{
			get { return this.attributes; }
		}
		#endregion
		#region IPhotoFolder Members

		public PhotoList Items
		{
			get
			{
				return this.photos;
			}
		}
		//文件夹对象存储照片实体对象列表
		IPhotoList IPhotoFolder.Items
		{
			get
			{
				return this.photos;
			}
		}

		object IObjectIdKeyDataItem.Id
		{
			get { return this.Id; }
		}

		public string Id
		{
			get { return ""; }
		}
		#endregion

		#region ITitledObject Members

		public string Title
		{
			get
			{
				// Takes the last segment of the path: "/sdcard/DCIM/Camera" gives "Camera", and a
				// path ending in a separator gives "".
				return System.IO.Path.GetFileName(path);
			}
			set
			{
				if (this.Title != value)
				{
					title = value;
				}
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
		}
		#endregion
		
		#region IMobileItemSync Members

		public event SyncItemCompletedHandler SyncItem
		{
			// Handlers are neither stored nor removed, so subscribing to this event has no effect.
			add
			{
			}
			remove
			{
			}
		}

		#endregion

		#region IMediaFolder Members

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IThumbnailMedia Members

		public IAsyncTask SetThumbnail(IFileProvider provider, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		#endregion

        #region ISaveable Members
        /// <summary>
        /// Same steps as the photo save: accept changes when Modified, and always report success.
        /// </summary>
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
            DataItemState state = this.ItemState;

            if (state == DataItemState.Modified)
                AcceptChanges();

            return true;
        }
        /// <summary>
        /// On a Succeeded result, changes are accepted again, whatever state the folder had during
        /// the work step.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Succeeded)
            {
                AcceptChanges();
            }
        }
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            var task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);

            task.Start();
            return task;
        }
        #endregion
	}
}
