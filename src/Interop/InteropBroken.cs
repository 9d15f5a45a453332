/*
 * Wraps calls into the native rescue, SD-card and database recovery libraries behind static
 * helpers that trace each call and turn most exceptions into -1, false or an empty string. Callers
 * set up logging and the recovery libraries, detect a recovery-mode device, and then scan raw
 * storage or pull files and databases from the phone. Raw scanning shares one static native
 * handle: InitRawRecovery must succeed before StartScanSD, StopScanSD or FetchFileById do
 * anything, and UnInitRawRecovery resets it. Native scan events arrive in OpeCallBack, which
 * passes them to whichever of scanSDCallBack or fetchSDCallBack the caller has set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;

using ZALRELIN.Configuration;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken.Interop
{
    internal static class InteropBroken
    {
        #region Varaibles
        /// <summary>
        /// Receives forwarded native raw-scan events; OpeCallBack uses it first when both this
        /// field and fetchSDCallBack are set.
        /// </summary>
        public static OPE_CALLBACK scanSDCallBack;
        /// <summary>
        /// Receives forwarded native raw-scan events only while scanSDCallBack is null.
        /// </summary>
        public static OPE_CALLBACK fetchSDCallBack;       

        //broken recovery rescue
        private static OPE_CALLBACK opeRawCallBack;
        /// <summary>
        /// Native raw recovery handle. IntPtr.Zero means not initialised; StartScanSD and
        /// FetchFileById then return false and StopScanSD does nothing.
        /// </summary>
        public static IntPtr rawRecoveryHandle = IntPtr.Zero;
        /// <summary>
        /// Guards the init and uninit of rawRecoveryHandle so two threads cannot both open a raw
        /// recovery handle.
        /// </summary>
        static object lockhandle = new object();
        static IntPtr FactoryModeHandler = IntPtr.Zero;

        /// <summary>
        /// Makes InitLog run its folder setup and native log calls at most once, since it is set
        /// before either runs.
        /// </summary>
        static bool isInitLog = false;
        /// <summary>
        /// Pairs InitDBRecovery with UnInitDBRecovery so the native init and uninit calls are not
        /// repeated while already in that state.
        /// </summary>
        static bool isInitDBRecovery = false;
        /// <summary>
        /// Becomes true only when a config DB update task reports success; nothing in this class
        /// resets it.
        /// </summary>
        static bool isUpdateConfigerDB = false;
        #endregion

        #region Broken recovery rescue log file
        /// <summary>
        /// Creates the "Brokenlog" folder under the app data path and points both native libraries'
        /// logs into it. The flag is set first, so every later call returns at once whatever
        /// happened in this one.
        /// </summary>
        internal static void InitLog()
        {
            if (!isInitLog)
            {
                isInitLog = true;
                string logFolder = Path.Combine(BaseConfig.MyAppDataPath, "Brokenlog");
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // A native call that throws, for example because its DLL cannot be loaded, is only
                // traced, so logging setup never stops the caller.
                try
                {
                    WSAndroidDBRecovery.WSDBRecoveryInitLog(logFolder);
                    WsAndroidRecoveryRescue.WSAR_SetLogPath(Path.Combine(logFolder, "WsAndroidRecoveryRescue.log"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[AndroidRecoveryRescue] - InitLog() Exeption Expetion: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts a config DB update task whose completion handler records success in
        /// isUpdateConfigerDB.
        /// </summary>
        internal static void CheckDBUpdate()
        {
            new UpdateConfigerDBTask(DownladConfigerDbFinished, null).Start();
        }

        static void DownladConfigerDbFinished(object sender, SyncCompletedEventArgs e)
        {
            // A failed update leaves the flag at its previous value.
            if (e.IsSuccessCompleted)
            {
                isUpdateConfigerDB = true;
            }
        }

        /// <summary>
        /// Clears only the rescue package; raw recovery and DB recovery have their own uninit
        /// methods.
        /// </summary>
        internal static void Uninit()
        {
            WsAndroidRecoveryRescue.WSAR_ClearRescuePackage();
        }
        #endregion

        #region WsAndroidRecoveryRescue
        /// <summary>
        /// The native call fills a 64 KB buffer with back-to-back NUL-terminated ANSI strings and
        /// returns how many there are. The loop reads each one and steps past its terminator: for
        /// "A\0BC\0" and a count of 2 it reads at offset 0, then at offset 2. The mapping file is
        /// copied into place first. If an exception occurs, the strings read so far are returned.
        /// </summary>
        internal static List<string> WSARGetSupportDevices()
        {
            CopyRescueMappingFile();

            List<string> listDevices = new List<string>();

            Int32 len = 65536; // 64K buff
            // Filled by the native call, but the loop relies on the returned deviceCount instead.
            Int32 count = 0;

            int deviceCount;

            IntPtr buff = Marshal.AllocHGlobal(len);
            try
            {
                deviceCount = WsAndroidRecoveryRescue.WSAR_GetSupportDevices(buff, len, ref count);
                string str;
                IntPtr wordPtr = buff;
                for (int i = 0; i < deviceCount; i++)
                {
                    str = Marshal.PtrToStringAnsi(wordPtr);
                    listDevices.Add(str);
                    // Skips the string plus its one-byte terminator, so "BC" moves the pointer on
                    // by 3 bytes.
                    wordPtr = new IntPtr(wordPtr.ToInt64() + str.Length + 1);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_GetSupportDevices Exception: " + ex.Message);
            }
            finally
            {
                // Runs even when the native call throws, so the unmanaged buffer is never left
                // allocated.
                Marshal.FreeHGlobal(buff);
            }

            return listDevices;
        }

        /// <summary>
        /// Seeds the rescue mapping file into a fixed download folder under the roaming application
        /// data folder, copying it from beside the running executable. Nothing happens when the
        /// target already exists or when the executable's folder has no such file.
        /// </summary>
        private static void CopyRescueMappingFile()
        {
            //copy the rescue2.mapping.encrypt file
            string downloadMappingFile = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Syromex\\WSRoot\\down\\Rescue\\rescue2.mapping.encrypt");

            // An existing target file is never overwritten.
            if (File.Exists(downloadMappingFile)) return;

            if (!Directory.Exists(Path.GetDirectoryName(downloadMappingFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(downloadMappingFile));
            }

            string filePath = Path.Combine(Path.GetDirectoryName(
                Process.GetCurrentProcess().MainModule.FileName), "rescue2.mapping.encrypt");

            if (File.Exists(filePath))
            {
                File.Copy(filePath, downloadMappingFile);
            }
        }

        /// <summary>
        /// Finds the recovery device's serial and then asks whether it is ready, in that order;
        /// devicePsn is empty and the result false when no device is found.
        /// </summary>
        internal static bool RecoveryModeDeviceExists(out string devicePsn)
        {
            devicePsn = WSARGetRecoveryDeviceSerial();

            if (String.IsNullOrEmpty(devicePsn))
                return false;

            return WSARIsRecoveryDeviceReady(devicePsn);
        }

        /// <summary>
        /// Returns true only when the native call returns 0 (DBRecoveryError.SUCCESS); any other
        /// code or an exception gives false.
        /// </summary>
        internal static bool WSARDownloadRescueEnviroment(string deviceTag, WSAR_EVENT_CALLBACK callback)
        {
            try
            {
                Trace.WriteLine(String.Format("Begin WSAR_DownloadRescueEnviroment deviceTag {0}", deviceTag));
                int ret = WsAndroidRecoveryRescue.WSAR_DownloadRescueEnviroment(deviceTag, callback);
                Trace.WriteLine(String.Format("End WSAR_DownloadRescueEnviroment return {0}", ret));
                return ret == (int)DBRecoveryError.SUCCESS;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_DownloadRescueEnviroment Exception: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the native result unchanged, or -1 if the call throws.
        /// </summary>
        internal static int WSARDetectSamsungFlashableDevice()
        {
            int ret = -1;
            try
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - Begin WSAR_DetectSamsungFlashableDevice...");
                ret = WsAndroidRecoveryRescue.WSAR_DetectSamsungFlashableDevice();
                Trace.WriteLine(String.Format("[WsAndroidRecoveryRescue] - End WSAR_DetectSamsungFlashableDevice return {0}", ret));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_DetectSamsungFlashableDevice Exception: " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// devInfo is filled by the native call; -1 means the call threw.
        /// </summary>
        internal static int WSARWAndroidFlashDeviceInfo(string deviceSerial, ref AndroidFlashDeviceInfo devInfo)
        {
            int ret = -1;
            try
            {
                ret = WsAndroidRecoveryRescue.WSARW_AndroidFlashDeviceInfo(deviceSerial, ref devInfo);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSARW_AndroidFlashDeviceInfo Exception: " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Looks up flash device details by model name; SaveBrushDeviceInfo treats any nonzero
        /// return, including this -1, as failure.
        /// </summary>
        internal static int WSARWGetFlashDeviceInfoByModel(string model, ref AndroidFlashDeviceInfo devInfo)
        {
            int ret = -1;
            try
            {
                ret = WsAndroidRecoveryRescue.WSARW_GetFlashDeviceInfoByModel(model, ref devInfo);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSARW_GetFlashDeviceInfoByModel Exception: " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// WsAndroidRecoveryRescue _InstallRescueEnviromentWithoutDriver
        /// </summary>
        /// <param name="deviceTag">model</param>
        /// <returns></returns>
        internal static int WSARInstallRescueEnviromentWithoutDriver(string deviceTag, WSAR_EVENT_CALLBACK callback, ref WSAR_DeviceDetails pDevice)
        {
            // Passes the native return code through; -1 is returned if the call throws.
            try
            {
                Trace.WriteLine(String.Format("Begin WSAR_InstallRescueEnviromentWithoutDriver deviceTag {0}", deviceTag));
                int ret = WsAndroidRecoveryRescue.WSAR_InstallRescueEnviromentWithoutDriver(deviceTag, callback, ref pDevice);
                Trace.WriteLine(String.Format("End WSAR_InstallRescueEnviromentWithoutDriver return {0}", ret));
                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_InstallRescueEnviromentWithoutDriver Exception: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// WsAndroidRecoveryRescue _InitRescueEnviroment
        /// </summary>
        internal static int WSARInitRescueEnviroment(string deviceTag, WSAR_EVENT_CALLBACK callback, ref WSAR_DeviceDetails pDevice)
        {
            // Passes the native return code through; -1 is returned if the call throws.
            try
            {
                Trace.WriteLine(String.Format("Begin WSAR_InitRescueEnviroment deviceTag {0}", deviceTag));
                int ret = WsAndroidRecoveryRescue.WSAR_InitRescueEnviroment(deviceTag, callback, ref pDevice);
                Trace.WriteLine(String.Format("End WSAR_InitRescueEnviroment return {0}", ret));
                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_InitRescueEnviroment Exception: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// WsAndroidRecoveryRescue _GetRecoveryDevice
        /// </summary>
        internal static string WSARGetRecoveryDeviceSerial()
        {
            // The buffer holds up to 32 characters, the same length passed to the native call. A
            // return of 1 or more counts as a device found; anything lower or an exception gives
            // an empty string.
            try
            {
                StringBuilder serial = new StringBuilder(32);
                int ret = WsAndroidRecoveryRescue.WSAR_GetRecoveryDevice(serial, 32);
                Trace.WriteLine(String.Format("[WsAndroidRecoveryRescue] - WSAR_GetRecoveryDevice serial={0}, ret={1}", serial.ToString(), ret));
                return ret >= 1 ? serial.ToString() : String.Empty;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("[WsAndroidRecoveryRescue] - WSAR_GetRecoveryDevice Exception: {0}", ex.Message));
                return String.Empty;
            }
        }

        /// <summary>
        /// WsAndroidRecoveryRescue _IsRecoveryDeviceReady
        /// </summary>
        internal static bool WSARIsRecoveryDeviceReady(string deviceSerial)
        {
            // Any nonzero native result counts as ready; an exception counts as not ready.
            try
            {
                Trace.WriteLine(String.Format("[WsAndroidRecoveryRescue] - WSAR_IsRecoveryDeviceReady {0} Begin...", deviceSerial));
                int ret = WsAndroidRecoveryRescue.WSAR_IsRecoveryDeviceReady(deviceSerial);
                Trace.WriteLine(String.Format("[WsAndroidRecoveryRescue] - WSAR_IsRecoveryDeviceReady End, ret={0}", ret));
                return ret != 0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[WsAndroidRecoveryRescue] - WSAR_IsRecoveryDeviceReady Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Unlike the wrappers above, this has no exception handling, so a failing native call
        /// throws to the caller.
        /// </summary>
        internal static int WSARWGetBrokenPhoneDbFile(string szSerial, OPE_CALLBACK callback, string savePath)
        {
            Trace.WriteLine(String.Format("...Begin WSARWGetBrokenPhoneDbFile Serial {0} savePath {1}", szSerial, savePath));
            int ret = WsAndroidRecoveryRescue.WSARW_GetPhoneDbFile(szSerial, callback, savePath);
            Trace.WriteLine(String.Format("...End WSARWGetBrokenPhoneDbFile return {0}", ret));
            return ret;
        }

        /// <summary>
        /// WsAndroidRecoveryRescue _GetPhoneFile
        /// </summary>
        internal static int WSARWGetPhoneFile(string szSerial, OPE_CALLBACK callback, string srcPath, string savePath)
        {
            // Also has no exception handling: exceptions reach the caller, and native failures
            // arrive only as the return code.
            Trace.WriteLine(String.Format("Begin WSARWGetPhoneFile srcPath: {0}, dstPath: {1}", srcPath, savePath));
            int ret = WsAndroidRecoveryRescue.WSARW_GetPhoneFile(szSerial, callback, srcPath, savePath);
            Trace.WriteLine(String.Format("End WSARWGetPhoneFile return {0}", ret));
            return ret;
        }

        /// <summary>
        /// Asks the native library for the phone's root path and adds the media subfolder to it.
        /// The path is decoded with the system default ANSI encoding and trailing NULs are removed.
        /// When nothing is returned, a fixed sdcard0 path is used. Example: "/storage/emulated/0"
        /// becomes "/storage/emulated/0/WhatsApp/Media/".
        /// </summary>
        internal static string GetWhatsappAttachRemotePath(string serial)
        {
            #region get remote directory
            int rootPathLen = 256;
            string rootPathString = String.Empty;
            byte[] rootPathBytes = new byte[rootPathLen];

            IntPtr buffer = Marshal.AllocHGlobal(rootPathBytes.Length);
            // AllocHGlobal does not clear memory, so copying the zeroed array in makes sure any
            // string the native side writes is followed by NULs for TrimEnd to strip.
            Marshal.Copy(rootPathBytes, 0, buffer, rootPathLen);

            Trace.WriteLine("Begin GetWhatsappAttachRemotePath");
            int retRootPath = WsAndroidRecoveryRescue.WSARW_SearchWhatsAppAttachPath(serial, buffer, rootPathBytes.Length);
            
            // A negative result leaves rootPathString empty, which leads to the fixed fallback
            // path below.
            if (retRootPath >= 0)
            {
                Marshal.Copy(buffer, rootPathBytes, 0, rootPathBytes.Length);
                rootPathString = System.Text.Encoding.Default.GetString(rootPathBytes).TrimEnd('\0');
            }

            Trace.WriteLine(String.Format("End GetWhatsappAttachRemotePath ret: {0} rootPath: {1}",
                                           retRootPath, rootPathString));

            Marshal.FreeHGlobal(buffer);

            if (String.IsNullOrEmpty(rootPathString))
            {
                return "/storage/sdcard0/WhatsApp/Media/";
            }

            // The separator follows the root's style: a root starting with "/" gets forward
            // slashes, and any other root gets backslashes.
            return rootPathString + (rootPathString.StartsWith("/") ?
                "/WhatsApp/Media/" : "WhatsApp\\Media\\");
            #endregion
        }

        /// <summary>
        /// Get Whatsapp backup db
        /// </summary>
        /// <param name="serial">Device serial</param>
        /// <returns></returns>
        internal static string GetWhatsappBackupDBFile(string serial)
        {            
            // Turns the attachment path into the databases folder by replacing every "Media" with
            // "Databases". It then asks the native side for the most recently modified ".crypt7"
            // file there. Example: "/storage/sdcard0/WhatsApp/Media/" becomes
            // "/storage/sdcard0/WhatsApp/Databases/". The result is empty when no file is found or
            // the path does not start with "/".
            string backupPath = GetWhatsappAttachRemotePath(serial).Replace("Media", "Databases");
            
            #region
            if (backupPath.StartsWith("/"))
            {
                int lenDbBackup = 1024;
                byte[] cBytesDbBackup = new byte[lenDbBackup];

                IntPtr bufferDbBackup = Marshal.AllocHGlobal(cBytesDbBackup.Length);
                // Zeroes the 1 KB unmanaged buffer for the same reason as the root path buffer
                // above.
                Marshal.Copy(cBytesDbBackup, 0, bufferDbBackup, lenDbBackup);
                Trace.WriteLine(String.Format("Begin WsAndroidRL_GetLastModifiedFile from {0}", backupPath));

                int ret = WsAndroidRecoveryRescue.WSARW_GetLastModifiedFile(serial, backupPath, ".crypt7", bufferDbBackup, lenDbBackup);
                // Here only 0 counts as success; any other code empties the result.
                if (ret == 0)
                {
                    Marshal.Copy(bufferDbBackup, cBytesDbBackup, 0, cBytesDbBackup.Length);
                    backupPath = System.Text.Encoding.Default.GetString(cBytesDbBackup).TrimEnd('\0');
                }
                else
                {
                    backupPath = String.Empty;
                }

                Trace.WriteLine(String.Format("End WsAndroidRL_GetLastModifiedFile ret={0} file {1} ", ret, backupPath));

                Marshal.FreeHGlobal(bufferDbBackup);
            }
            else
            {
                // Backslash-style paths are not searched on the device and give an empty result.
                backupPath = String.Empty;
            }
            #endregion

            return backupPath;
        }
        #endregion

        #region Broken recovery RL library
        /// <summary>
        /// Initialize raw recovery for the device
        /// </summary>
        internal static bool InitRawRecovery(string serial)
        {
            // The lock makes sure at most one raw recovery handle is open. Once a handle exists,
            // later calls return true without reopening it, even for a different serial.
            lock (lockhandle)
            {
                if (IntPtr.Zero != rawRecoveryHandle)
                {
                    return true;
                }

                try
                {
                    rawRecoveryHandle = WsAndroidRecoveryRescue.WSARW_InitRawRecovery(serial);
                    // FactoryModeHandler is initialised together with rawRecoveryHandle, but only rawRecoveryHandle decides
                    // success.
                    FactoryModeHandler = WsSdCardRecover.WSSDREC_InitRecovery(1);

                    return rawRecoveryHandle != IntPtr.Zero;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("[WSAndroidRecoveryLib] - WsAndroidRL_InitRawRecovery Exception: {0}", ex.Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Frees the shared raw recovery handle; calling it while no handle exists does nothing.
        /// </summary>
        internal static void UnInitRawRecovery()
        {
            lock (lockhandle)
            {
                if (IntPtr.Zero == rawRecoveryHandle)
                {
                    return;
                }

                try
                {
                    WsAndroidRecoveryRescue.WSARW_UnInitRawRecovery(rawRecoveryHandle);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("[WSAndroidRecoveryLib] - UnInitRawRecovery Exception: {0}", ex.Message));
                }
                finally
                {
                    // Reset even when the native uninit throws, so the next InitRawRecovery opens
                    // a new handle.
                    rawRecoveryHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Creates the temp folder and then, if a raw handle exists, sets the scan file type, sets
        /// the temp path and starts the disk scan. A failure to set the file type is only traced
        /// and the scan still goes ahead. Returns true only when both the temp path and the scan
        /// calls return 0; without a handle it returns false after creating the folder.
        /// </summary>
        internal static bool StartScanSD(string tempPath, RawFileScanType scanType)
        {
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            if (IntPtr.Zero != rawRecoveryHandle)
            {
                try
                {
                    // scanType is a bit set, so Photo | Video is passed as 3 and All as 15.
                    int ret = WsAndroidRecoveryRescue.WSARW_SetScanFileType(rawRecoveryHandle, (uint)scanType);
                    if (ret != 0)
                    {
                        Trace.WriteLine("[InteropBroken] - StartScanSD WSARW_SetScanFileType fail:" + ret);
                    }

                    ret = WsAndroidRecoveryRescue.WSARW_SetScanTempPath(rawRecoveryHandle, tempPath);
                    if (ret == 0)
                    {
                        // Keeping the delegate in a static field keeps it reachable after this
                        // method returns; native code must not call into a delegate that has been
                        // collected.
                        opeRawCallBack = new OPE_CALLBACK(OpeCallBack);
                        ret = WsAndroidRecoveryRescue.WSARW_ScanDisk(rawRecoveryHandle, opeRawCallBack);
                        if (ret == 0)
                        {
                            return true;
                        }
                        else
                        {
                            Trace.WriteLine("[InteropBroken] - StartScanSD WSARW_ScanDisk fail:" + ret);
                        }                    
                    }
                    else
                    {
                        Trace.WriteLine("[InteropBroken] - StartScanSD WSARW_SetScanTempPath fail:" + ret);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("[InteropBroken] - StartScanSD Exception: {0}", ex.Message));
                }
            }

            return false;
        }

        /// <summary>
        /// Stops the scan and clears the transfer queue, then blocks the calling thread for 1.5
        /// seconds. Does nothing without a handle.
        /// </summary>
        internal static void StopScanSD()
        {
            if (IntPtr.Zero != rawRecoveryHandle)
            {
                WsAndroidRecoveryRescue.WSARW_StopScanDisk(rawRecoveryHandle);
                WsAndroidRecoveryRescue.WSARW_ClearTransferQueue(rawRecoveryHandle);

                System.Threading.Thread.Sleep(1500);
            }
        }

        /// <summary>
        /// Passes each native scan event to scanSDCallBack if it is set, otherwise to
        /// fetchSDCallBack, and returns that handler's result. It returns 0 when neither is set or
        /// the handler throws, so no managed exception goes back into native code.
        /// </summary>
        private static int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            Trace.WriteLine(String.Format("Scan SDCard Callback, type: {0}, data1: {1}", type, data1));

            try
            {
                if (scanSDCallBack != null)
                {
                    return scanSDCallBack(type, data1, data2);
                }
                else if (fetchSDCallBack != null)
                {
                    return fetchSDCallBack(type, data1, data2);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OpeCallBack:" + ex.ToString());
            }

            return 0;
        }

        internal static bool FetchFileById(string fileId)
        {
            // Short-circuits on a zero handle, so the native fetch is only called once raw
            // recovery is set up; true only when it returns 0.
            return IntPtr.Zero != rawRecoveryHandle &&
                WsAndroidRecoveryRescue.WSARW_GetFileByFileID(rawRecoveryHandle, fileId) == 0;
        }
        #endregion

        #region broken recovery DB library
        /// <summary>
        /// Only the first call's configDBPath reaches the native init until UnInitDBRecovery clears
        /// the flag; the native return code is ignored.
        /// </summary>
        internal static void InitDBRecovery(string configDBPath)
        {
            if (!isInitDBRecovery)
            {
                isInitDBRecovery = true;
                WSAndroidDBRecovery.WSDBRecoveryInit(configDBPath);
            }
        }

        internal static void UnInitDBRecovery()
        {
            if (isInitDBRecovery)
            {
                isInitDBRecovery = false;
                // The running scan is stopped before the library is uninitialised.
                WSAndroidDBRecovery.StopScan();
                WSAndroidDBRecovery.UnInit();
            }
        }

        internal static int StartWSDBNormalScan(string srcPath, string savePath, DBScanType scanType, ScanProgressCallback callback)
        {
            Trace.WriteLine(String.Format("Begin {0} WDFDBRecoveryLib.WSDBNormalScan...", scanType.ToString()));
            // callback.Invoke wraps the caller's delegate in a new ScanProgressCallback for the
            // native call; the native return code is passed back unchanged with no exception
            // handling.
            int ret = WSAndroidDBRecovery.WSDBNormalScan(srcPath, savePath, scanType, callback.Invoke);
            Trace.WriteLine(String.Format("End WDFDBRecoveryLib.WSDBNormalScan type {0}, ret {1}", scanType.ToString(), ret));
            return ret;
        }
        #endregion
    }
}
