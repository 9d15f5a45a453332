/*
 * Keeps the playlists of one MusicManager, looked up by string Id and added by name or blank. Save
 * and Load return tasks that are not started here, so the caller must start them; OnBatchSave then
 * saves every playlist one after another, starting and waiting on each playlist's own save task.
 * OnLoadWork brackets its work with the Loading and Loaded states.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken
{
	internal class Playlists : DataItemList<Playlist, IPlaylist>, IPlaylists
	{
		private MusicManager owner;

		protected SyncState syncState;

		public Playlists(MusicManager owner)
		{
			this.owner = owner;
		}

		public MusicManager MusicManager
		{
			get { return owner; }
		}

		#region IMobileManagedItem Member

		public SyncState SyncState
		{
			get { return syncState; }
		}

		#endregion

		#region IMobileManagedItemWriteSync Member

		public MobileSyncSupports SyncSupports
		{
			get { return (MobileSyncSupports.SmartSync | MobileSyncSupports.BatchSync); }
		}


		IPlaylist IPlaylists.Find(object id)
		{
			// The id is cast to string, so a non-string id throws InvalidCastException.
			return Find((string)id);
		}

		public Playlist Find(string id)
		{
			foreach (Playlist playlist in this)
			{
				if (playlist.Id == id)
					return playlist;
			}

			return null;
		}

		#endregion
		#region IMobiileSync Members

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.Manual; }
		}

        

        #endregion

		public IPlaylist Add(string name)
		{
			Playlist playlist;
			foreach (Playlist pl in this)
			{
				// An existing playlist with exactly the same Title, compared case-sensitively, is
				// returned instead of a duplicate; a new one is committed at once by
				// AcceptChanges, unlike Add() below.
				if (pl.Title == name)
					return pl;
			}
			playlist = new Playlist(this, name);

			base.Add(playlist);
			base.AcceptChanges();
			return playlist;
		}

		public IPlaylist Add()
		{
			Playlist playlist = new Playlist(this);

			base.Add(playlist);
			return playlist;
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
		{
			// itemCompleted is not passed on; only allCompleted receives a result.
			return Save(allCompleted, userState);
		}

		public IAsyncTask Save(SyncCompletedHandler completed, object userState)
		{
			return new AsyncTask(new AsyncTaskWorkCallback(OnBatchSave), null, completed, userState);
		}

		private bool OnBatchSave(AsyncTask task, object userState)
		{
			foreach (Playlist playlist in this)
			{
				playlist.Save(null, null).Start().WaitDone();
			}
			return true;
		}

		protected bool OnLoadWork(AsyncTask task, object userState)
		{
			ListClear();
			syncState = SyncState.Loading;
			lock (this)
			{
				foreach (Playlist pl in this)
				{
					pl.AcceptChanges();
				}
				AcceptChanges();
			}
			syncState = SyncState.Loaded;

			return true;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			return new AsyncTask(new AsyncTaskWorkCallback(OnLoadWork), null, callback, userState);
		}

	}

}
