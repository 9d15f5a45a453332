/*
 * Holds the messages of one WhatsApp thread, with lookup by id and creation of new messages
 * numbered from the manager's running maximum. It reports read-only sync. Its load step succeeds
 * without reading, since ParseDB in the thread list fills it.
 */
using System.Collections.Generic;

using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappMsgItemList : BaseMsgItemList<WhatsappMsgItem, IWhatsappMsgItem>, IWhatsappMsgItemList {
        private WhatsappManager manager;
        private WhatsappThread owner;


        #region IWhatsappMsgItemList Members

        /// <summary>
        /// The thread constructor sets only owner and the manager constructor only manager. Add
        /// goes through owner, so it needs a list built from a thread.
        /// </summary>
        internal WhatsappMsgItemList(WhatsappThread thread) {
            this.owner = thread;
        }
        internal WhatsappMsgItemList(WhatsappManager manager) {
            this.manager = manager;
        }
        protected override bool OnLoad(AsyncTask task, object userState) {
            return true;
        }

        IWhatsappMsgItem IWhatsappMsgItemList.Find(int id) {
            return this.Find(id);
        }

        /// <summary>
        /// 通过Id 找到
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public WhatsappMsgItem Find(int id) {
            // Linear scan that returns the first message with a matching id, or null when none
            // matches or the list is empty.
            foreach (WhatsappMsgItem item in this) {
                if (item.Id == id) {
                    return item;
                }
            }
            return null;
        }
        #endregion



        public IMsgItem Add(string number, string body) {
            WhatsappMsgItem item = new WhatsappMsgItem(owner, number, body);
            // Pre-increments the shared maximum, so when 12 is the highest id the new message gets
            // 13.
            item.Id = ++owner.Owner.maxMsgId;
            this.Add(item);
            return item;
        }

        public override MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.None; }
        }

        public override MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Read; }
        }

        public WhatsappThread Owner {
            get { return this.owner; }
        }        

        #region IMobileList<IMsgItem> Member

        bool IMobileList<IMsgItem>.Remove(IMsgItem item) {
            return base.Remove(item);
        }

        IMsgItem IMobileList<IMsgItem>.this[int index] {
            get { return this[index]; }
        }

        #endregion
    }
}
