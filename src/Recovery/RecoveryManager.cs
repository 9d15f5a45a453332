/*
 * Implements the device recovery interface by returning the device's existing SD scan task from
 * RawScan, regardless of scan type, file types, handler or state; the stop and batch methods do
 * nothing.
 */
using Device = ZALRELIN.Device;
namespace ZALRELIN.Device.Android.Broken.Recovery
{
    class RecoveryManager : Device.IRecoveryManager
    {
        BrokenDevice device;

        public RecoveryManager(BrokenDevice device)
        {
            this.device = device;
        }

        #region IRecoveryManager Members

        public IAsyncTask RawScan(RawScanType scanType, RawScanFileType scanFileTypes, SyncCompletedHandler completed, object userState)
        {
            return device.ScanSDTask;
        }
        #endregion

        public void StopAllRecover()
        {
            
        }

        public void BeginBatchRecover()
        {
            
        }

        public void EndBatchRecover()
        {
            
        }
    }
}
