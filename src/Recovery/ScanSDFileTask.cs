/*
 * Scans the phone's SD card through the native raw-recovery library and blocks until the library
 * reports that the scan is finished. The native side calls ScanCallBack through a callback stored
 * in a static InteropBroken field. Each file-info callback becomes a ScanMedia that goes to the
 * photo, video, music or document manager and then into the fetch queue. Callbacks of other types
 * are passed on to whatever fetch callback is set at that moment. Fetching of all queued files
 * starts only after a scan that started.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken.Recovery
{
    /// <summary>
    /// Scans the phone's SD card into the device's scan folder. Each found file goes to the manager
    /// of its kind and is queued for fetching; the scan ends on Callback_Finish.
    /// </summary>
    class ScanSDFileTask : AsyncTask
    {
        BrokenDevice device;
        RawFileScanType scanType;
        OPE_CALLBACK scanCallBack;
        /// <summary>
        /// Starts unset; ScanCallBack sets it on Callback_Finish, and OnWork waits on it.
        /// </summary>
        ManualResetEvent finished = new ManualResetEvent(false);

        public ScanSDFileTask(BrokenDevice device, RawFileScanType scanType)
        {
            this.device = device;
            this.scanType = scanType;
        }

        protected override bool OnWork(object workUserState)
        {
            if (!InteropBroken.InitRawRecovery(device.DeviceInfo.SerialNumber))
            {
                return false;
            }

            // Reset so that a Finish signal from an earlier run does not release the wait at once.
            finished.Reset();
            scanCallBack = new OPE_CALLBACK(ScanCallBack);
            // The delegate is held in a field as well as in the static slot, so it stays
            // referenced while native code calls it.
            InteropBroken.scanSDCallBack = scanCallBack;
            bool started = InteropBroken.StartScanSD(device.ScanSavePath, scanType);
            if (started)
            {
                finished.WaitOne();
            }
            // Cleared after the wait, including when the start failed, so no later native callback
            // reaches this task.
            InteropBroken.scanSDCallBack = null;

            if (started)
            {
                // Fetching begins only once every file of the scan has been queued.
                device.FetchManager.StartAllFetch();
            }
            return started;
        }

        int ScanCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            switch (type)
            {
                case Callback_Type.Callback_FileInfo:
                    AddFile((WSAR_ScanFileInfo)Marshal.PtrToStructure(data2, typeof(WSAR_ScanFileInfo)));
                    break;
                case Callback_Type.Callback_Finish:
                    finished.Set();
                    break;
                // The fetch callback is copied to a local before the null check, so a slot cleared
                // in between cannot be invoked as null.
                default:
                    // Fetch results that arrive during the scan belong to the fetch manager.
                    OPE_CALLBACK fetch = InteropBroken.fetchSDCallBack;
                    if (fetch != null)
                    {
                        return fetch(type, data1, data2);
                    }
                    break;
            }
            return 0;
        }

        void AddFile(WSAR_ScanFileInfo info)
        {
            ScanMedia media = new ScanMedia();
            media.Id = info.fileId;
            media.FileName = info.fileName;
            media.DeviceFilePath = info.filePath;
            media.Size = info.fileSize;
            media.IsDeleted = info.isDeleted != 0;
            // Any nonzero native flag counts as Valid; for example, 0 gives Invalid and 1 or 2
            // give Valid.
            media.FileValid = info.fileValid != 0 ? FileValidLevel.Valid : FileValidLevel.Invalid;

            IScanMedia added;
            // A file type other than photo, video or audio goes to the document manager.
            switch ((RawFileScanType)info.fileType)
            {
                case RawFileScanType.ScanFile_Photo:
                    added = device.PhotoManager.AddScanMedia(media);
                    break;
                case RawFileScanType.ScanFile_Video:
                    added = device.VideoManager.AddScanMedia(media);
                    break;
                case RawFileScanType.ScanFile_Audio:
                    added = device.MusicManager.AddScanMedia(media);
                    break;
                default:
                    added = device.AppDocumentManager.AddScanMedia(media);
                    break;
            }
            // The queued item is the one that AddScanMedia returns, not necessarily the new
            // ScanMedia.
            device.FetchManager.AddPerFetchFile(added);
        }
    }
}
