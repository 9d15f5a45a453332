/*
 * Represents one WhatsApp conversation: a thread record plus its message list, linked to the
 * manager that hands out thread ids. The thread listens to its message list, so adding or removing
 * messages or attachments marks it Modified, and deleting the thread clears its messages. Its
 * properties map the interface names onto record fields such as the chat name and the WhatsApp
 * contact id.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappThread : BaseMsgThread<BaseWhatsappMsgThreadRecord>, IWhatsappThread {
        private WhatsappManager owner;
        private WhatsappMsgItemList items;
        /// <summary>
        /// Used for new threads, and the caller sets the id. Both constructors subscribe
        /// OnMsgItemChanged to the item list's ItemChanged event, which drives the Modified
        /// marking.
        /// </summary>
        internal WhatsappThread(WhatsappManager owner) {
            this.owner = owner;
            this.items = new WhatsappMsgItemList(this);
            this.items.ItemChanged += new DataItemChangeEventHandler(this.OnMsgItemChanged);
        }
        internal WhatsappThread(WhatsappManager owner, BaseWhatsappMsgThreadRecord record)
            : base(record) {
            this.owner = owner;
            // Keeps the manager's maximum thread id at least as large as every loaded id, so
            // WhatsappThreadList.Add numbers new threads after them.
            if (record.id > owner.maxThreadId) {
                owner.maxThreadId = record.id;
            }
            this.items = new WhatsappMsgItemList(this);
            this.items.ItemChanged += new DataItemChangeEventHandler(this.OnMsgItemChanged);
        }


        /// <summary>
        /// Adding or removing a message, or an attachment, marks an unchanged thread Modified.
        /// </summary>
        private void OnMsgItemChanged(object sender, DataItemChangeEventArgs e) {
            switch (e.Action) {
                case DataItemAction.Added:
                case DataItemAction.Removed:
                case DataItemAction.AttachmentAdded:
                case DataItemAction.AttachmentRemoved:
                    if (this.ItemState == DataItemState.Normal) {
                        this.SetModified();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the base handling first, then empties the message list once the thread is Deleted.
        /// </summary>
        protected override void OnItemChanged(DataItemAction action) {
            base.OnItemChanged(action);
            if (this.ItemState == DataItemState.Deleted) {
                this.items.Clear();
            }
        }

        /// <summary>
        /// Starts a task that has only a completion handler and user state and no work callback, so
        /// it completes without loading any messages here.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState) {
            AsyncTask task = new AsyncTask(completed, userState);
            task.Start();
            return task;
        }

        #region WhatsappThreadHelper
        /// <summary>
        /// Returns true as soon as any number in list compares equal to value through
        /// PhoneNumberUtils.compare with its flag set to true, and false for an empty list.
        /// </summary>
        private static bool ContainsNumber(String value, IEnumerable<String> list) {
            foreach (string number in list) {
                if (PhoneNumberUtils.compare(value, number, true)) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        public WhatsappManager Owner {
            get {
                return this.owner;
            }
        }

        #region IWhatsappThread
        public int Id {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string ContactId {
            get { return Record.contactuid; }
            set { Record.contactuid = value; }
        }
        public string ContactName {
            get { return this.Record.chatName; }
            set { this.Record.chatName = value; }
        }
        public int LastMsgId {
            get {
                return this.Record.lastmsgid;
            }
        }
        public string ChatIdentifier {
            get {
                return Record.contactwhatsappid;
            }
            set {
                Record.contactwhatsappid = value;
            }
        }
        #endregion

        public WhatsappMsgItemList Items {
            get { return this.items; }
        }

        IMsgItemList IMsgThread.Items {
            get { return this.items; }
        }
    }
}
