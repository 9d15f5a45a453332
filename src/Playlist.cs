/*
 * Keeps playlists as in-memory data items with their entries. A Playlist owns a PlaylistItems list
 * of PlaylistItem entries, each pointing at a media id. Adding an entry through the IPlaylistItems
 * interface marks the owning playlist as needing a save, and so does creating a playlist by name.
 * Saving accepts changes when that mark is set, then clears it. Many playlist properties throw
 * NotSupportedException, and entries cannot be saved on their own.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Conversion;
using System.Drawing.Imaging;
using System.Drawing;
using System.ComponentModel;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	class Playlist : DataItem<Playlist.ListRecord>, IPlaylist
	{
		public class ListRecord : DataRecord
		{
			public string id;
			public string name;
		}

		PlaylistItems items;
		Playlists parent;
		
		bool needSave = false;
		/// <summary>
		/// Leaves the record at its defaults and the save mark off, unlike the named constructor.
		/// </summary>
		public Playlist(Playlists owner)
		{
		    parent = owner;
		    items = new PlaylistItems(this);
		}
        public Playlist(Playlists owner, String name)
        {
            parent = owner;
            items = new PlaylistItems(this);
            // A named playlist starts without an id and marked for saving.
            this.Record.id = null;
            this.Record.name = name;
            needSave = true;
        }
		
		/// <summary>
		/// ID
		/// </summary>
		#region IObjectIdKeyDataItem Members

		object IObjectIdKeyDataItem.Id
		{
			get { return this.Id; }
		}
		
		public string Id
		{
			get { return this.Record.id; }
			set {
                this.Record.id = value;
            }
		}
		#endregion

		#region ITitledObject Members

		public string Title
		{
			get
			{
				return this.Record.name;
			}
			set
			{
				this.Record.name = value;
			}
		}
		#endregion

		#region IMediaFolder Members

		public MediaFolderKind Kind
		{
			get { return MediaFolderKind.Store; }
		}

		#endregion

		#region IPlaylist Members

		public PlaylistType Type
		{
			get { return PlaylistType.Normal; }
		}

		public MediaAttributes Attributes
		{
			get { return MediaAttributes.None; }
		}

		public MediaFolderCategory Category
		{
			get { return MediaFolderCategory.PlayList; }
		}

		IPlaylistItems IPlaylist.Items
		{
			get { return items; }
		}

		public PlaylistItems Items
		{
			get { return items; }
		}
		#endregion

		#region IMediaFolder Members


		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}
		#endregion
		
        #region ISaveable Members
        protected virtual bool OnSaveWork(AsyncTask task, object userState)
        {
			// The mark is cleared before changes are accepted; without the mark the step does
			// nothing but still reports success.
			if( needSave ){
				needSave = false;
				AcceptChanges();
			}
			return true;
        }
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
			if( e.Result == SyncResult.Succeeded ){
				AcceptChanges();
			}
        }
		
		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			// Unlike the Save of Photo and PhotoFolder, this returns the task without calling
			// Start.
			SyncItemAsyncTask task = new SyncItemAsyncTask(OnSaveWork, null, OnSaveCompleted, userState, callback, this);
			return task;
		}
        #endregion
        #region IPlaylist Members


        /// <summary>
        /// IsSmart through SmartInfo all throw NotSupportedException when read.
        /// </summary>
        public bool IsSmart
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsFolder
        {
            get { throw new NotSupportedException(); }
        }

        public bool Shuffled
        {
            get { throw new NotSupportedException(); }
        }

        public bool ShuffleItems
        {
            get { throw new NotSupportedException(); }
        }

        public object ParentId
        {
            get { throw new NotSupportedException(); }
        }

        public int PlayOrder
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime AddedTime
        {
            get { throw new NotSupportedException(); }
        }

        public DateTime ModifiedTime
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartCriteria
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] SmartInfo
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsAppleMusic
        {
            get { return false; }
        }

        /// <summary>
        /// Read by PlaylistItems so that it only sets the mark when it is not already set.
        /// </summary>
        public bool IsNeedSave { get { return needSave; } }

        public void setNeedSave()
        {
            needSave = true;
        }
        #endregion
    }

	class PlaylistItems : DataItemList<PlaylistItem, IPlaylistItem>, IPlaylistItems
	{
		Playlist owner;
		
		public PlaylistItems(Playlist owner){ this.owner = owner; }
		
		/// <summary>
		/// Reachable only through the IPlaylistItems interface. mediaId is cast to string, so
		/// another type throws InvalidCastException, and the owner is marked for save after the
		/// entry is added.
		/// </summary>
		IPlaylistItem IPlaylistItems.Add(object mediaId)
		{
			PlaylistItem item = new PlaylistItem((string)mediaId);
			base.Add(item);
			
            if(!owner.IsNeedSave)
			    owner.setNeedSave();

			return item;
		}

		public IPlaylistItem FindById(object id)
		{
			foreach( PlaylistItem item in this ){
				// Id is an int, so Equals matches only a boxed int of the same value: FindById(5)
				// finds the entry with id 5, while 5L or "5" find nothing and return null.
				if( item.Id.Equals( id ) )
					return item;
			}
			return null;
		}

		public bool RemoveById(object id)
		{
			// Scans from the end, removes only the highest-index match and returns true. With no
			// match the list is unchanged and false is returned. Removing does not mark the owner
			// for save.
			for( int idx=base.Count-1;idx>=0;idx-- ){
				if( base[idx].Id.Equals(id) ){
					base.RemoveAt(idx);
					return true;
				}
			}
			return false;
		}
	}

	class PlaylistItem : DataItem<PlaylistItem.ItemRecord>, IPlaylistItem
	{
		public class ItemRecord : DataRecord
		{
			public int id;
			public int order;
			public string mediaid;
		}
		
		IPlayableMedia music;
		
		public PlaylistItem( string mediaid )
		{
			this.Record.mediaid = mediaid;
			// The id is a random non-negative int, seeded from a fresh Guid's hash, and not a
			// sequence number. Two entries can draw the same id; FindById then returns the earlier
			// one and RemoveById removes the later.
			Random rand = new Random(Guid.NewGuid().GetHashCode());
			this.Record.id = rand.Next();
		}
		
		#region IPlaylistItem Members
		
		public object MediaId
		{
			get{ return this.Record.mediaid; }
		}

		public int Order
		{
			get { return this.Record.order; }
			set { this.Record.order = value; }
		}

		public bool Checked { get; set; }

		#endregion

		#region IObjectIdKeyDataItem Members

		object IObjectIdKeyDataItem.Id
		{
			get { return this.Record.id; }
		}

		public int Id
		{
			get { return this.Record.id; }
			set { this.Record.id = value; }
		}

		#endregion
		
		#region IPlaylistItem Members

        public IPlayableMedia Media { get { return this.music;} set { this.music = value; } }

		#endregion
		
		#region IMobileItemSync Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
