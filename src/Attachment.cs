/*
 * Wraps one part of a text or multimedia message as a data item backed by an AttachmentRecord. The
 * record is filled from a parttable node by FromNode, which also works out the file name, the
 * extension and a local cache path. Content is read from the device through ADBFileStream, or
 * pulled with ADBFileHelper.PullFile. Both use the PSN of the device that owns the message's
 * thread, plus the record's Path. Added and modified times come from the owning SmsItem, not from
 * the record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Broken
{
	internal class Attachment : DataItem<Attachment.AttachmentRecord>, IAttachment
	{

		#region field
		
		private SmsItem smsItem;
		private object lockObj = new object();
		
		#endregion

		public Attachment(SmsItem smsItem)
		{
			this.smsItem = smsItem;
		}
		
		/// <summary>
		/// Builds the attachment straight from a device part row; every record field is derived in
		/// FromNode.
		/// </summary>
		public Attachment(SmsItem smsItem, ZALRELIN.Device.Base.SMS.AndroidSmsRecord.parttable node)
		{
			this.smsItem = smsItem;
			this.Record.FromNode(node);
		}

		#region Load embed image
		
		/// <summary>
		/// Copies the whole attachment into a MemoryStream before decoding, because the device
		/// stream is closed in the finally block while Image.FromStream needs its source stream to
		/// stay open for as long as the image is used.
		/// </summary>
		public System.Drawing.Image GetThumbnailImage(System.Drawing.Size size)
		{
			Stream thumImgStream = null;
			try
			{
				thumImgStream = this.Open(FileStreamAccess.Read, FileOptions.RandomAccess);
				var ms = new MemoryStream();
				StreamHelper.CopyTo(thumImgStream, ms);
				ms.Position = 0;

				return System.Drawing.Image.FromStream(ms);
			}
			finally
			{
				if (thumImgStream != null)
				{
					thumImgStream.Close();
				}
			}
		}
		#endregion
		#region IFileMedia members

		/// <summary>
		/// Returns null for SmilTxt parts, so callers must handle a null stream; any other type
		/// gets a new device stream on Path.
		/// </summary>
		public Stream Open(FileStreamAccess mode, FileOptions options)
		{
			if (this.MediaType == MediaType.SmilTxt)
				return null;
			return new ADBFileStream(this.smsItem.Thread.Owner.Device.Connection.DeviceInfo.PSN, this.Path);
		}

		/// <summary>
		/// Pulls the file at Path from the device identified by the owner chain's PSN into storage,
		/// reporting through completed with userState.
		/// </summary>
		public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
		{
			return ADBFileHelper.PullFile(this.smsItem.Thread.Owner.Device.Connection.DeviceInfo.PSN, Path, storage, true, completed, userState);
		}

		public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#endregion

		#region IThumbnailImage members

		public IAsyncTask GetThumbnail(IFileConsumer storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			
			return null;
		}

		public IAsyncTask SetThumbnail(IFileProvider source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		#endregion

		IAsyncTask uploadTask;
		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			return this.uploadTask;
		}
		
		/// <summary>
		/// 获取保存任务
		/// </summary>
		public IAsyncTask GetSaveTask(SyncItemCompletedHandler callback, object userState)
		{
			return this.uploadTask;
		}

		private void OnUploadCompleted(object sender, SyncCompletedEventArgs e)
		{
			this.uploadTask = null;
		}

		#region IMobileAssignable members

		/// <summary>
		/// Only IAttachment sources are copied, and only size and the two times; any other object
		/// leaves the record unchanged. The times go into record fields, while this class's
		/// AddedTime and ModifiedTime still report the message's time.
		/// </summary>
		public virtual void Assign(object src)
		{
			IAttachment att = src as IAttachment;
			if (att != null)
			{
				this.Record.fileSize = att.Size;
				this.Record.createTime = att.AddedTime;
				this.Record.modifiedTime = att.ModifiedTime;
			}
		}

		#endregion

		/// <summary>
		/// Changes the id only when the ids differ and oldId is the current one, for example Id 5
		/// with RemapId(9, 5) becomes 9, while RemapId(9, 4) does nothing. AcceptChanges after
		/// EndEdit commits the new id so the item is not left marked as edited.
		/// </summary>
		public void RemapId(int newId, int oldId)
		{
			if (newId != oldId && oldId == Id)
			{
				this.BeginEdit();
				Id = newId;
				this.EndEdit();
				this.AcceptChanges();
			}
		}

		#region properties

		/// <summary>
		/// An attachment with no owning message has nothing to wait for and reports done; otherwise
		/// the message's own wait decides.
		/// </summary>
		internal bool WaitSaveDone()
		{
			if (this.smsItem == null)
				return true;
			
			return this.smsItem.WaitSaveDone();
		}

		private void loadTask_Completed(object sender, SyncCompletedEventArgs e)
		{
		}

		public SmsItem Owner
		{
			get { return smsItem; }
		}

		public int Id
		{
			get { return Record.id; }
			set { Record.id = value; }
		}

		/// <summary>
		/// The interface view returns the same int id, boxed, so lookups must compare against a
		/// boxed int.
		/// </summary>
		object IObjectIdKeyDataItem.Id
		{
			get { return Record.id; }
		}

		public string MimeType
		{
			get { return Record.mimeType; }
			set { Record.mimeType = value; }
		}

		public string Location
		{
			get { return Record.localpath; }
		}

		public string FileName
		{
			get { return Record.fileName; }
			set { Record.fileName = value; }
		}

		public string Path
		{
			get { return Record.path; }
			set { Record.path = value; }
		}

		public string Extension
		{
			get { return Record.extension; }
			set { Record.extension = value; }
		}

		public StoreMedium StoreMedium
		{
			get { return StoreMedium.Phone; }
		}

		public MediaAttributes Attributes
		{
			get { return MediaAttributes.None; }
		}

		public string Title
		{
			get { return Record.title; }
			set { Record.title = value; }
		}

		public MediaType MediaType
		{
			get { return Record.mediaType; }
			set { Record.mediaType = value; }
		}

		public long Size
		{
			get { return Record.fileSize; }
			internal set { this.Record.fileSize = value; }
		}

		/*The sms item's time, not the attachment's own time*/
		public DateTime AddedTime
		{
			get { return this.smsItem.Time; }
		}

		public DateTime ModifiedTime
		{
			get { return this.smsItem.Time; }
		}

		#endregion

		#region Attachment Record

		/// <summary>
		/// String fields start empty so callers can read them without null checks; extension alone
		/// starts null and stays null when no extension can be found.
		/// </summary>
		public class AttachmentRecord : DataRecord
		{

			public string localpath = String.Empty;
			public string path = String.Empty;
			public string fileName = String.Empty;
			public string mimeType = String.Empty;
			public string title = String.Empty;
			public string extension;
			public int id;

			public DateTime createTime;
			public DateTime modifiedTime;
			public long fileSize;
			public MediaType mediaType;


			public AttachmentRecord()
			{
			}

			public void FromNode(ZALRELIN.Device.Base.SMS.AndroidSmsRecord.parttable node)
			{
				this.id = node._id;
				this.IsRecovered = node.isdeleted;
				this.path = node._data;
				this.mimeType = node.ct;
				this.title = node.text;
				this.mediaType = MediaTypeHelper.MediaTypeByMimeType(node.ct);
				// Falls back to the cl value when name is null or empty.
				this.fileName = String.IsNullOrEmpty(node.name) ? node.cl : node.name;
				if (!String.IsNullOrEmpty(path))
				{
					// The cache folder is MyAppDataPath\DBCache\Thumbs\SMS; the attachment's own
					// file name is appended below when the path can be parsed.
					this.localpath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(ZALRELIN.Configuration.BaseConfig.MyAppDataPath, "DBCache"), "Thumbs"), "SMS");
					try
					{
						// Cuts the device path at the first NUL, for example "/data/a.jpg\0xx"
						// becomes "/data/a.jpg". A NUL at index 0 is left as is. If parsing
						// throws, the error is logged and localpath stays the bare cache folder.
						if (path.IndexOf('\0') > 0)
							path = path.Substring(0, path.IndexOf('\0'));
						localpath = System.IO.Path.Combine(localpath, System.IO.UnixPath.GetFileName(path));
					}
					catch (Exception ex)
					{
						Common.Loger.Error(ex);
					}
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("AndroidSmsRecord.parttable _data is null ," + this.fileName);
				}
				try
				{
					// When the file name has no extension, one is looked up by MIME type and
					// appended with a dot, so "photo" with a lookup result of "jpg" becomes
					// "photo.jpg". TrimStart drops the leading dot that Path.GetExtension
					// includes, so extension holds "jpg" in both cases.
					var ext = System.IO.Path.GetExtension(fileName);
					if (string.IsNullOrEmpty(ext))
					{
						ext = Common.MimeTypes.ExtensionByMimeType(mimeType);
						if (!string.IsNullOrEmpty(ext))
							this.fileName += "." + ext;
					}

					if (!string.IsNullOrEmpty(ext))
					{
						this.extension = ext.TrimStart('.');
					}
				}
				catch { }
			}

		}

		#endregion
	}
}
