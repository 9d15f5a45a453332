/*
 * Wraps one WhatsApp message record together with its owning thread and attachment list. Loaded
 * messages come in through the record constructor, which keeps the manager's maximum message id
 * current. New messages start with a random id, which list code replaces. Deleting a message
 * clears its attachments.
 */
using System;

using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappMsgItem : BaseMsgItem<BaseWhatsappMessageRecord>, IWhatsappMsgItem {
        private WhatsappThread thread;
        private WhatsappAttachmentList attachments;
        #region constructors
        /// <summary>
        /// The id comes from a Random seeded with a new Guid's hash. WhatsappMsgItemList.Add then
        /// overwrites it with the next sequential id.
        /// </summary>
        internal WhatsappMsgItem(WhatsappThread thread) {
            this.attachments = new WhatsappAttachmentList(this);
            this.thread = thread;
            this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
        }
        internal WhatsappMsgItem(WhatsappThread thread, BaseWhatsappMessageRecord record)
            :base(record) {
            this.thread = thread;
            // Raises the manager's maximum so that ids handed out later are higher than every
            // loaded one. Loading ids 5 and then 12 leaves 12, and the next added message gets 13.
            if (record.id > thread.Owner.maxMsgId) {
                thread.Owner.maxMsgId = record.id;
            }
            this.attachments = new WhatsappAttachmentList(this);
        }
        internal WhatsappMsgItem(WhatsappThread thread, String number, String content)
            : this(thread) {
            // All trailing semicolons are removed, so "123;456;;" becomes "123;456"; a null or
            // empty number is stored as "Draft". The time is set to now.
            if (!string.IsNullOrEmpty(number)) {
                number = number.TrimEnd(';');
            }
            else {
                number = "Draft";
            }
            this.Record.number = number;
            this.Record.text = content;
            this.Record.time = DateTime.Now;
        }

        #endregion
        /// <summary>
        /// After the base copy, MsgType is also taken over when the source is a WhatsApp message;
        /// other sources get only the base copy.
        /// </summary>
        public override void Assign(object source) {
            base.Assign(source);
            IWhatsappMsgItem item = source as IWhatsappMsgItem;
            if (item != null) {
                MsgType = item.MsgType;
            }
        }
        /// <summary>
        /// Runs the base handling first, then empties the attachment list once this message is in
        /// the Deleted state.
        /// </summary>
        protected override void OnItemChanged(DataItemAction action) {
            base.OnItemChanged(action);
            if (this.ItemState == DataItemState.Deleted) {
                this.attachments.Clear();
            }
        }

        public WhatsappThread Thread {
            get {
                return thread;
            }
        }

        #region IWhatsappMsgItem 属性
        public int Id {
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// Reads the id of the owning thread, or 0 with no thread; the setter writes the record's
        /// thread id.
        /// </summary>
        public int ThreadId {
            get {
                if (this.thread != null) {
                    return this.thread.Id;
                }
                return 0;
            }
            set {
                Record.threadId = value;
            }
        }
        #endregion

        #region IMsgItem
        IAttachmentList IMsgItem.Attachments {
            get { return this.attachments; }
        }
        #endregion
        public WhatsappAttachmentList Attachments {
            get { return this.attachments; }
        }

        MsgType IMsgItem2.MsgType {
            get { return base.MsgType; }
        }

        MsgNoticeType IMsgItem2.NoticeType {
            get { return base.NoticeType;}
        }

        string IMsgItem2.ToNumber {
            get { return base.ToNumber; }
        }

        string IMsgItem2.ToName {
            get { return base.ToName; }
        }
    }
}
