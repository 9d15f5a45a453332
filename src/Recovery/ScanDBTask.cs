using System.Diagnostics;
using System.IO;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken.Recovery
{
    /// <summary>
    /// Runs the database recovery engine over the databases pulled for one kind, from its folder
    /// under DBCacheResourcePath to the same folder under ScanResultDBPath.
    /// </summary>
    class ScanDBTask : AsyncTask
    {
        protected BrokenDevice device;
        DBScanType scanType;
        ScanProgressCallback progressCallback;

        public ScanDBTask(BrokenDevice device, DBScanType scanType)
        {
            this.device = device;
            this.scanType = scanType;
        }

        protected override bool OnWork(object workUserState)
        {
            // The folder GetPhoneDBTask pulls into is named after the scan type.
            string folder = scanType.ToString();
            progressCallback = new ScanProgressCallback(OnProgress);
            int ret = InteropBroken.StartWSDBNormalScan(Path.Combine(device.DBCacheResourcePath, folder),
                Path.Combine(device.ScanResultDBPath, folder), scanType, progressCallback);
            return ret == (int)DBRecoveryError.SUCCESS;
        }

        int OnProgress(DBCallbackType callbackType, DBScanType type, int current, int total)
        {
            Trace.WriteLine(string.Format("[ScanDBTask] {0} {1}: {2}/{3}", type, callbackType, current, total));
            return 0;
        }
    }

    /// <summary>
    /// The WhatsApp scan: the same engine run, which succeeds only when it leaves msgstore.db.
    /// </summary>
    class ScanWhatsAppDBTask : ScanDBTask
    {
        public ScanWhatsAppDBTask(BrokenDevice device, DBScanType scanType)
            : base(device, scanType)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            return base.OnWork(workUserState) && File.Exists(device.ScanWhatsAppDBPath);
        }
    }
}
