/*
 * Holds the attachments of one WhatsApp message and adapts them to the generic attachment list
 * interfaces. New attachments are created with the owning message. The list is read-only for
 * syncing, and its load step does no work; entries are added by the thread list's database parse.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappAttachmentList : ZALRELIN.Device.Base.BaseAttachmentList<WhatsappAttachment, IWhatsappAttachment>, IWhatsappAttachmentList {
        private WhatsappMsgItem owner;

        public WhatsappAttachmentList(WhatsappMsgItem owner) {
            this.owner = owner;
        }
        #region IAttachmentList 成员

        IAttachment IAttachmentList.Add(string title, string fileName, string mimeType, MediaType mediaType) {
            return this.Add(title, fileName, mimeType, mediaType);
        }

        /// <summary>
        /// Builds the attachment against the owner message, appends it, and returns that same
        /// instance.
        /// </summary>
        public WhatsappAttachment Add(string title, string fileName, string mimeType, MediaType mediaType) {
            WhatsappAttachment attachment = new WhatsappAttachment(this.owner, title, fileName, mimeType, mediaType);
            this.Add(attachment);
            return attachment;
        }

        #endregion
        /// <summary>
        /// Reports success without reading anything, so a load leaves the list's contents as they
        /// are.
        /// </summary>
        protected override bool OnLoad(AsyncTask task, object userState) {
            return true;
        }
        public WhatsappMsgItem Owner {
            get { return this.owner; }
        }

        public override MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.None; }
        }

        public override MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Read; }
        }

        #region IMobileList<IAttachment> Member

        IAttachment IAttachmentList.Find(object id) {
            return base.Find(id);
        }

        bool IMobileList<IAttachment>.Remove(IAttachment item) {
            return base.Remove(item);
        }

        IAttachment IMobileList<IAttachment>.this[int index] {
            get { return this[index]; }
        }

        #endregion
    }
}
