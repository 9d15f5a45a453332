/*
 * Represents one attachment of a WhatsApp message, marked as stored in the database. It reads and
 * writes the attachment's bytes at Path on the phone, using the serial number reached through the
 * owning message, thread and device. Open returns an ADBFileStream, Get pulls the file into a
 * consumer through ADBFileHelper, and Put hands a source to the device file manager. The explicit
 * interface members expose the record id, Data and Duration under the interface types.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Drawing;
using Common = ZALRELIN.Common;
using Device = ZALRELIN.Device;
using Base = ZALRELIN.Device.Base;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken
{
    partial class WhatsappAttachment : Base.BaseAttachment<Base.BaseWhatsappMsgAttachmentRecord>, IWhatsappAttachment
    {
        WhatsappMsgItem owner;

        public WhatsappAttachment(WhatsappMsgItem owner)
        {
            this.owner = owner;
            StoreMedium = ZALRELIN.Device.StoreMedium.Database;
        }

        public WhatsappAttachment(WhatsappMsgItem owner, string title, string fileName, string mimeType, MediaType mediaType)
            : this(owner)
        {
            // StoreMedium is set again after the chained constructor has already set it to the
            // same value.
            Record.From(title, fileName, mimeType, mediaType);
            StoreMedium = ZALRELIN.Device.StoreMedium.Database;
        }

        /// <summary>
        /// Wraps an existing record passed to the base class instead of the one filled by
        /// Record.From.
        /// </summary>
        public WhatsappAttachment(WhatsappMsgItem owner, Base.BaseWhatsappMsgAttachmentRecord newRecord)
            : base(newRecord)
        {
            this.owner = owner;
            StoreMedium = ZALRELIN.Device.StoreMedium.Database;
        }

        public Image GetThumbnailImage(Size size)
        {
            // The bytes are buffered in a MemoryStream because Image.FromStream needs its stream
            // to stay usable while the device stream is disposed at the end of this block.
            using (Stream stream = this.Open(FileStreamAccess.Read, FileOptions.RandomAccess))
            {
                MemoryStream ms = new MemoryStream();
                StreamHelper.CopyTo(stream, ms);
                ms.Position = 0;
                return Image.FromStream(ms);
            }
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            // Each call opens a new stream on the device path for this attachment's phone.
            return new ADBFileStream(owner.Thread.Owner.Device.DeviceInfo.SerialNumber, Path);
        }

        public IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState)
        {
            return ADBFileHelper.PullFile(owner.Thread.Owner.Device.DeviceInfo.SerialNumber, Path, storage, true, completed, userState);
        }

        public IAsyncTask Put(IFileProvider source, SyncCompletedHandler completed, object userState)
        {
            return Owner.Thread.Owner.Device.FileManager.PutFile(this.Path, source, completed, userState);
        }

        public WhatsappMsgItem Owner { get { return owner; } }
        public int MsgId { get { return owner.Id; } }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// The object-typed key returns the same Record.id, boxed.
        /// </summary>
        object Device.IObjectIdKeyDataItem.Id
        {
            get { return Record.id; }
        }

        public string PreviewPath
        {
            get { return Record.previewPath; }
        }

        IAttachmentData Device.IAttachment2.Data
        {
            get
            {
                return this.Data;
            }
        }

        TimeSpan IAttachment2.Duration
        {
            get { return this.Duration; }
        }
    }
}
