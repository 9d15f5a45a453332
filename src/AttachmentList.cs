/*
 * Holds the attachments of one SmsItem. Add turns a title, a file name and a MIME type into a new
 * Attachment with a normalised MIME type, media type, random file name and extension, then appends
 * it. Find searches by Id, one item at a time. Save gathers each attachment's save task into a
 * single MultiAsyncTask.
 */
using System;
using System.Xml.XPath;

namespace ZALRELIN.Device.Android.Broken
{
	internal class AttachmentList : DataItemList<Attachment, IAttachment>, IAttachmentList
	{
		
		private SmsItem smsItem;
		private SyncState syncState;

		public AttachmentList(SmsItem smsItem)
		{
			this.smsItem = smsItem;
		}

		/// <summary>
		/// The mediaType argument is always replaced by the value derived from the final MIME type.
		/// A missing MIME type is guessed from the file name, and falls back to
		/// application/octet-stream.
		/// </summary>
		public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
		{
			if (string.IsNullOrEmpty(mimeType))
			{
				mimeType = Common.MimeTypes.MimeTypeByFileName(fileName);
				if (string.IsNullOrEmpty(mimeType))
					mimeType = "application/octet-stream";
			}
			
			mediaType = MediaTypeHelper.MediaTypeByMimeType(mimeType);
			if (mediaType == MediaType.ContactsTxt)
				mimeType = "text/x-vcard";
			else if (mimeType.IndexOf("quicktime", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				mimeType = mimeType.Replace("quicktime", "3gpp");
			}
			else if (mimeType.ToLower().Contains("flac"))
			{
				mimeType = mimeType.Replace("flac", "mp3");
			}

			// SMIL parts get the fixed name smil.xml. Plain text keeps its file name and an empty
			// extension, because the block below is skipped.
			if (mimeType == "application/smil")
				fileName = "smil.xml";
			string extension = string.Empty;
			if (mimeType != "text/plain")
			{
				// An extension from the file name or the title is appended as it is. One from the
				// MIME table gets a dot added first. In each case the name becomes a 32-digit hex
				// GUID without hyphens, for example "clip.3gp" becomes "<32 hex digits>.3gp".
				extension = System.IO.UnixPath.GetExtension(fileName);

				if (string.IsNullOrEmpty(extension))
				{
					try
					{
						extension = System.IO.UnixPath.GetExtension(title);
					}
					catch { }
				}

				if (String.IsNullOrEmpty(extension))
				{
					extension = Common.MimeTypes.ExtensionByMimeType(mimeType);
					if (!string.IsNullOrEmpty(extension))
						fileName = Guid.NewGuid().ToString().Replace("-", String.Empty) + "." + extension;
				}
				else
				{
					fileName = Guid.NewGuid().ToString().Replace("-", String.Empty) + extension;
				}
			}

			Attachment att = new Attachment(this.smsItem);
			att.MimeType = mimeType;
			att.Title = title;
			att.MediaType = mediaType;
			att.FileName = fileName;
			att.Extension = extension;
			this.Add(att);
			return att;
		}

		/// <summary>
		/// Uses object.Equals on the boxed ids, so the id type must match: a boxed long 5 does not
		/// match an int id of 5.
		/// </summary>
		public IAttachment Find(object id)
		{
			foreach (IAttachment item in this)
			{
				if (object.Equals(item.Id, id))
					return item;
			}
			return null;
		}

		public IAsyncTask Save(SyncCompletedHandler callback, object userState)
		{
			return Save(callback, null, userState);
		}

		/// <summary>
		/// Each attachment's save task is added to one combined task, which is started before it is
		/// returned; allCompleted fires through that combined task.
		/// </summary>
		public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
		{
			MultiAsyncTask multiTask = new MultiAsyncTask(allCompleted, userState);
			foreach (Attachment att in this)
			{
				multiTask.Add(att.GetSaveTask(itemCompleted, userState));
			}
			multiTask.Start();
			return multiTask;
		}

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			throw new NotImplementedException();
		}

		#region Properties
		public SmsItem SmsItem
		{
			get { return this.smsItem; }
		}

		public MobileSyncMethods SupportSyncMethods
		{
			get { return MobileSyncMethods.All; }
		}

		public SyncState SyncState
		{
			get { return this.syncState; }
			internal set { this.syncState = value; }
		}

		public MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Get | MobileSyncSupports.Put; }
		}
		#endregion
	}
}
