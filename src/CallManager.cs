/*
 * Serves the recovered call log through one CallItemList built in the constructor. PrepareSave
 * maps each purpose to a task. AddItem succeeds at once, GetItem loads the list unless it is
 * already Completed, and SaveAll goes to ClearAll, which returns null. Hangup and CheckSave also
 * return null.
 */
using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Broken
{
    class CallManager : ICallManager
    {
        /// <summary>
        /// Fixed flags reported through Capacitabilities.
        /// </summary>
        private const CallCapacitabilities capacitabilities = CallCapacitabilities.AddCall | CallCapacitabilities.RemoveCall;
        private BrokenDevice device;
        private CallItemList list;
        public CallManager(BrokenDevice device)
        {
            this.device = device;
            list = new CallItemList(this);
        }
        /// <summary>
        /// Copies the handler into a local before the null check, so a subscriber leaving between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        private void OnCallInNotification(CallInEventArgs e)
        {
            CallInEventHandler handler = CallInNotification;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        /// <summary>
        /// Any purpose other than the three handled cases throws ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.AddItem:
                    return new DummyAsyncTask(true, completed, userState);
                case PurposeOfPrepareSave.GetItem:
                    if (list.SyncState == SyncState.Completed)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }
                    return list.Load(completed, userState);
                case PurposeOfPrepareSave.SaveAll:
                    return ClearAll(completed, userState);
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
            get
            {
                return device;
            }
        }

        public ICallItemList CallLog
        {
            get { return list; }
        }

        public CallCapacitabilities Capacitabilities
        {
            get { return capacitabilities; }
        }

        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            return null;
        }

        public event CallInEventHandler CallInNotification;
    }
}
