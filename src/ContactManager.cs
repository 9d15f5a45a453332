/*
 * Loads contacts and accounts from the recovered contacts database. The load worker returns at
 * once once state is Completed. Otherwise it clears the lists, makes sure the shared phone
 * database fetch has succeeded, runs the contact scan task and parses contacts2.db. Accounts are
 * read first, and their errors are only logged so contacts still load. Groups and labels are
 * created here, but parsing does not fill them. PrepareSave follows the same purpose mapping as
 * the call manager, keyed on this manager's own SyncState.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken.Interop;
using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Device.Base.Contacts;

namespace ZALRELIN.Device.Android.Broken
{
    class ContactManager : IContactManager
    {
        private BrokenDevice device;
        private ContactList contacts;
        private ContactGroupList groups;
        private ContactAccountList accounts;
        private ContactPropertyLabelList labels;
        private SyncState syncState;

        /// <summary>
        /// The account list is built with the device, the group list with this manager, and the
        /// contact list with both.
        /// </summary>
        public ContactManager(BrokenDevice device)
        {
            this.device = device;
            accounts = new ContactAccountList(device);
            groups = new ContactGroupList(this);
            contacts = new ContactList(this,device);
            labels = new ContactPropertyLabelList();
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return Load(50,null,completed,userState);
        }

        /// <summary>
        /// pageSize and pageCompleted are not passed to the worker, which always reads the whole
        /// database.
        /// </summary>
        public IAsyncTask Load(int pageSize,SyncPageReadHandler pageCompleted,SyncCompletedHandler completed, object userState)
        {
            return AsyncTask.NewTask(string.Empty, new AsyncTaskFunc(OnLoadWorker), completed, userState);
        }

        /// <summary>
        /// A failure in fetch, scan or parse leaves state Working, so the next load repeats
        /// everything; only a full success sets Completed.
        /// </summary>
        bool OnLoadWorker(AsyncTask task)
        {
            if (syncState == SyncState.Completed)
            {
                return true;
            }
            bool result = false;
            syncState = SyncState.Working;
            // Accounts, groups and contacts are emptied before reloading; labels are not touched.
            accounts.Clear();
            groups.ListClear();
            contacts.ListClear();

            // Same shared phone database task as the call log loader, so whichever loader runs
            // first performs the fetch.
            GetPhoneDBTask getDBTask = device.LoadPhoneDBtask;
            if (!getDBTask.IsSuccessCompleted)
            {
                result = task.ExecuteTask(getDBTask);
            }
            else
            {
                result = true;
            }
            if (result)
            {
                // Each attempt builds a new contact scan task, which first initialises the native
                // engine.
                result = task.ExecuteTask(device.GetScanDBTask(DBScanType.Contact));
                if (result)
                {
                    try
                    {
                        // As with call logs, a parse error fails the load and leaves it to be
                        // retried.
                        ParseDB();
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                    finally
                    {
                        if (result)
                        {
                            syncState = SyncState.Completed;
                        }
                    }
                }
            }
            return result;
        }


        void ParseDB()
        {
            // If the database file does not exist, the lists stay empty and the load still
            // succeeds.
            using (AndroidContactDB dbContact = new AndroidContactDB(device.ScanContactDBPath, false))
            {
                if (dbContact.Exists)
                {
                    //先读账号表
                    try
                    {
                        // Accounts are deduplicated by name, so a repeated name keeps only the
                        // first record.
                        foreach (BaseAccountRecord accountRecord in dbContact.GetAccounts())
                        {
                            if (Accounts.Find(accountRecord.name) == null)
                            {
                                Accounts.Add(new ContactAccount(accountRecord));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An account read error is logged and swallowed, so contact records are
                        // still parsed.
                        Loger.Error(ex);
                    }

                    foreach (BaseContactRecord record in dbContact.GetItems())
                    {
                        // Recovered records are deduplicated through the Contact overload of Find;
                        // other records are deduplicated by id, keeping the first record with each
                        // id.
                        if (record.IsRecovered)
                        {
                            Contact contact = new Contact(this, record);
                            if (!Contacts.Find(contact))
                            {
                                Contacts.ListAdd(contact);
                                contact.AcceptChanges();
                            }
                        }
                        else
                        {
                            if (Contacts.Find(record.id) == null)
                            {
                                Contact contact = new Contact(this, record);
                                Contacts.ListAdd(contact);
                                contact.AcceptChanges();
                            }
                        }

                    }
                }
            }
        }

        private void OnLoadContacts(object sender, SyncCompletedEventArgs args)
        {
            if (args.Result == SyncResult.Completed)
            {
                syncState = SyncState.Completed;
            }
            else
            {
                syncState = SyncState.Error;
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// AddItem succeeds at once, GetItem loads unless Completed, SaveAll calls ClearAll, which
        /// returns null, and any other purpose throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.AddItem:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.GetItem:
                    if (this.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return this.Load(completed, userState);
                case PurposeOfPrepareSave.SaveAll:
                    return this.ClearAll(completed, userState);
                default:
                    throw new ArgumentOutOfRangeException("Purpose");
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public BrokenDevice Device
        {
            get { return device; }
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        /// <summary>
        /// Sum of the three lists' versions, so a change in any one of them changes this value.
        /// </summary>
        public int SyncVersion
        {
            get { return accounts.SyncVersion + groups.SyncVersion + contacts.SyncVersion; }
        }


        public MobileSyncSupports SyncSupports 
        { 
            get { return MobileSyncSupports.Read | MobileSyncSupports.Write; } 
        }

        /// <summary>
        /// Fixed flags reported to callers regardless of what the recovered database contains.
        /// </summary>
        public ContactCapacitabilities Capacitabibities 
        { 
            get { return ContactCapacitabilities.AddAccount | ContactCapacitabilities.MultiGroup | ContactCapacitabilities.AddContact | ContactCapacitabilities.ContactPic; } 
        }


        IContactAccountList IContactManager.Accounts
        {
            get { return Accounts; }
        }
        public ContactAccountList Accounts
        {
            get { return this.accounts; }
        }

        public ContactGroupList Groups
        {
            get { return groups; }
        }

        IContactGroupList IContactManager.Groups
        {
            get { return this.Groups; }
        }

        public ContactList Contacts
        {
            get { return contacts; }
        }

        IContactList IContactManager.Contacts
        {
            get { return this.Contacts; }
        }

        public ContactPropertyLabelList Labels
        {
            get { return labels; }
        }

        IContactPropertyLabelList IContactManager.Labels
        {
            get { return this.Labels; }
        }
    }
}
