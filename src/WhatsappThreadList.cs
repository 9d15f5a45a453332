/*
 * Loads WhatsApp conversations from the device's scanned database into the manager's thread list
 * and exposes them through the read-only thread list interfaces. A load first makes sure the phone
 * database task and then the WhatsApp scan have run. It then parses the threads, their messages
 * and each message's attachments, accepting changes on each loaded object and marking each filled
 * list Complete. Adding a thread numbers it from the manager's running maximum, and saving does
 * nothing.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Base;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken {
    internal class WhatsappThreadList : BaseMsgThreadList<WhatsappThread, IWhatsappThread>, IWhatsappThreadList {

        WhatsappManager owner;
        internal WhatsappThreadList(WhatsappManager owner) {
            this.owner = owner;
        }

        /// <summary>
        /// The phone database task must finish before the WhatsApp scan runs, and parsing runs only
        /// if both succeed. A parse error fails the load, and the list is marked Complete only after
        /// a successful parse.
        /// </summary>
        protected override bool OnWayLoad(AsyncTask task, MobileResLoadWay loadWay) {
            bool result = false;
            GetPhoneDBTask phoneDBTask = this.owner.Device.LoadPhoneDBtask;
            // A phone database task that has already succeeded is not run again, and that earlier
            // success counts as the first step passing.
            if (!phoneDBTask.IsSuccessCompleted) {
                result = task.ExecuteTask(phoneDBTask);
            }
            else {
                result = true;
            }
            if (result) {
                result = task.ExecuteTask(this.owner.Device.GetScanDBTask(DBScanType.WhatsApp));
                if (result) {
                    try {
                        this.ParseDB(task);
                    }
                    catch (Exception) {
                        result = false;
                    }
                    finally {
                        if (result) {
                            this.syncState = SyncState.Complete;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Always returns false, so the check in ParseDB that calls it never skips a record;
        /// existingThread is only filled in as a side effect.
        /// </summary>
        private bool Find(BaseWhatsappMsgThreadRecord record, out WhatsappThread existingThread) {
            existingThread = null;           
            foreach (WhatsappThread thread in owner.Threads) {
                if (thread.Id == record.id) {
                    existingThread = thread;
                    break;
                }
            }
            return false;
        }

        private void ParseDB(AsyncTask task) {        
            // The database at the scanned path is disposed when parsing ends, also when an
            // exception passes up to OnWayLoad. If the file does not exist, all parsing is skipped
            // and the load still counts as successful.
            using (AndroidWhatsappMsgDB db = new AndroidWhatsappMsgDB(this.owner.Device.ScanWhatsAppDBPath, false)) {
                if (db.Exists) {
                    foreach (BaseWhatsappMsgThreadRecord record in db.GetThreads()) {
                        WhatsappThread thread = null;
                        if (!record.IsRecovered && Find(record, out thread)) 
                            continue;
                        
                        // A non-null thread here is an existing thread with the record's id, and
                        // it is reused. Otherwise a new thread is built from the record, appended,
                        // and has its changes accepted.
                        if (thread == null) {
                            thread = new WhatsappThread(this.owner, record);
                            this.owner.Threads.ListAdd(thread);
                            thread.AcceptChanges();
                        }
                    }
                    // This second pass covers every thread in the list, including those present
                    // before this parse. Each thread's cached message load runs to completion
                    // before messages from the database are appended.
                    foreach (WhatsappThread thread in this.owner.Threads) {
                        task.ExecuteTask(thread.Items.Load(SyncLoadKind.Cached));
                        foreach (BaseWhatsappMessageRecord itemRecord in db.GetItems(thread)) {
                            // The record constructor raises the manager's maximum message id as
                            // each message is loaded.
                            WhatsappMsgItem item = new WhatsappMsgItem(thread, itemRecord);
                            thread.Items.ListAdd(item);
                            item.AcceptChanges();
                            foreach (BaseWhatsappMsgAttachmentRecord attachmentRecord in db.GetAttachments(item)) {
                                WhatsappAttachment attachment = new WhatsappAttachment(item, attachmentRecord);
                                item.Attachments.ListAdd(attachment);
                                attachment.AcceptChanges();
                            }
                            // Set only after all of this message's attachment records have been
                            // added.
                            item.Attachments.SyncState = SyncState.Complete;
                        }
                        thread.Items.SyncState = SyncState.Complete;
                    }
                }
            }
            
        }


        /// <summary>
        /// Reports success without writing anything, in line with the read-only sync settings.
        /// </summary>
        protected override bool OnSave(AsyncTask task, object userState) {
            return true;
        }

        #region IMsgThreadList

        /// <summary>
        /// Linear search by id that returns the first match, or null.
        /// </summary>
        public IWhatsappThread Find(int id) {
            foreach (WhatsappThread thread in this) {
                if (thread.Id == id) {
                    return thread;
                }
            }
            return null;
        }

        public override MobileSyncMethods SupportSyncMethods {
            get { return MobileSyncMethods.None; }
        }

        public override MobileSyncSupports SyncSupports {
            get { return MobileSyncSupports.Read; }
        }

        public WhatsappManager Owner {
            get { return this.owner; }
        }



        #endregion

        #region IWhatsappThreadList Member

        /// <summary>
        /// Pre-increments the manager's maximum thread id, so with loaded ids up to 7 the new
        /// thread gets 8. The numbers are added to the record's number infos, and lastTime becomes
        /// the thread time before the thread is appended.
        /// </summary>
        public IMsgThread Add(string[] numbers, DateTime lastTime) {
            WhatsappThread thread = new WhatsappThread(this.owner);
            thread.Id = ++this.owner.maxThreadId;
            thread.Record.numberInfos.Add(numbers);
            thread.Time = lastTime;
            this.ListAdd(thread);
            return thread;
        }

        #endregion

        #region IMsgThreadList Member


        IMsgThread IMsgThreadList.Find(string[] numbers) {
            return base.Find(numbers);
        }

        #endregion

        #region IMobileList<IMsgThread> Member

        bool IMobileList<IMsgThread>.Remove(IMsgThread item) {
            return base.Remove(item);
        }

        IMsgThread IMobileList<IMsgThread>.this[int index] {
            get { return this[index]; }
        }

        #endregion
    }
}
