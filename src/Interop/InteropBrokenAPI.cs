using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Android.Broken.Interop
{
    /// <summary>
    /// Cdecl to match the native DllImports. data2's meaning depends on the type.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int OPE_CALLBACK(Callback_Type type, int data1, IntPtr data2);

    public delegate int ScanProgressCallback(DBCallbackType callbackType, DBScanType scanType, int current, int total);

    /// <summary>
    /// Field order and sizes must match the native struct exactly. ByValTStr sizes are fixed
    /// buffers, so longer strings are cut.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct AndroidFlashDeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
        public string serial_number;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string manufacturer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
        public string model;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string version;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
        public string build_dispaly_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string product_name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string product_device;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string product_board;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string board_platform;
    }

    /// <summary>
    /// Filled by the native init and install calls. Sequential layout is the struct default, so
    /// field order must match native.
    /// </summary>
    struct WSAR_DeviceDetails
    {
        public UInt32 pid;
        public UInt32 vid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string serial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string deviceInstanceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string hardwareIds;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string compatibleIds;
    }

    public struct WSAR_Progress
    {
        public Int64 current;
        public Int64 total;
        public int state;
    }

    /// <summary>
    /// Values go up from 0 in order, so inserting a member would shift the native codes.
    /// </summary>
    enum WSAR_DownloadState
    {
        kWSAR_Download_Stopped = 0,
        kWSAR_Download_Pending,
        kWSAR_Download_Downloading,
        kWSAR_Download_Done,
        kWSAR_Download_Invalid
    }

    public enum WSAR_EventType
    {
        WSAR_Event_RescueEnviroment_BeginFlash = 0,
        WSAR_Event_RescueEnviroment_EndFlash = 1,
        WSAR_Event_Download = 2,
        WSAR_Event_FindFile = 3,
        WSAR_Event_AnalyzeProgress = 4,
        WSAR_Event_BeginPreInstallSamsungDownloaingDriver = 5,
        WSAR_Event_EndPreInstallSamsungDownloaingDriver = 6,
        WSAR_Event_BeginDownloadPackge = 7,
        WSAR_Event_EndDownloadPackage = 8,
        WSAR_Event_DownloadPackageProgress = 9,
        WSAR_Event_BeginFlashingDevice = 10,
        WSAR_Event_EndFlashingDevice = 11,

        WSAR_Event_WillRebootDeviceToNormalMode = 20,
        WSAR_Event_WillRebootDeviceToRecoveryMode = 21,
        WSAR_Event_WillRebootDeviceToDownloadingMode = 22,
        WSAR_Event_DidDetectNormalDevice = 24,
        WSAR_Event_DidDetectRecoveryDevice = 25,
        WSAR_Event_DidDetectDownloadingDevice = 26,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int WSAR_EVENT_CALLBACK(int event_type, IntPtr data);

    /// <summary>
    /// Values after Callback_Begin = 1 are implicit up to Callback_FileInfo = 36, so inserting a
    /// member shifts the native codes.
    /// </summary>
    enum Callback_Type
    {
        Callback_Begin = 1,
        Callback_Finish,
        Callback_File,
        Callback_Progress,
        Callback_ConfirmOnPhone,
        Callback_RestartPhoneBegin,    // reboot the phone and waiting device online
        Callback_RestartPhoneEnd,      // reboot the phone and waiting device online
        Callback_FramaRootBegin,
        Callback_FramaRootEnd,
        Callback_AdbBackupBegin,
        Callback_AdbBackupEnd,
        Callback_AdbRestoreBegin,
        Callback_AdbRestoreEnd,
        Callback_SonyRestoreBegin,
        Callback_SonyRestoreEnd,
        Callback_ServiceTestBegin,    // stop background Apk for rescuing
        Callback_ServiceTestEnd,      // start background Apk for rescuing
        Callback_UnknownSourceBegin,  // enable allowing install applications from unknown sources.
        Callback_UnknownSourceEnd,    // disable allowing install applications from unknown sources.
        Callback_USBWithChargeOnlyBegin,    // usb connect only charger
        Callback_USBWithChargeOnlyEnd,      // usb connect mass storage
        Callback_USBWithMTPOnlyBegin,       // usb connect only mtp
        Callback_USBWithMTPOnlyEnd,         // usb connect mass storage
        Callback_AdbDisconnected,
        Callback_AdbReconnected,
        Callback_AutoOperationBegin,
        Callback_AutoOperationEnd,
        Callback_WaitForDeviceAuth,
        Callback_WaitForDevice,             // waiting device online
        Callback_SdCardInitDone,
        Callback_GetDbErroeMessage,
        Callback_VerifyAppDisplay,
        Callback_VerifyAppDisappear,
        Callback_VerifyAppFailure,
        Callback_FileInfo = 36,
        Callback_TransferFileFail = 37,


        Callback_DbCarverError = 100,
        Callback_DbCarverCarving = 101,
        Callback_DbCarverDone = 102,
        Callback_DbCarverPause = 103,

        Callback_DeleteScan = 200,          // Database Delete File Reovery.
        Callback_FormatScan = 201,          // Database Format Recovery.(sdcard format, TWRP wipe data)
        Callback_DeepScan = 202             // Database Deep Scan.
    }

    /// <summary>
    /// Bit flags: combine them with OR, for example Photo|Audio = 5.
    /// </summary>
    enum RawFileScanType
    {
        ScanFile_None = 0,
        ScanFile_Photo = 1,
        ScanFile_Video = 2,
        ScanFile_Audio = 4,
        ScanFile_Document = 8,
        All = ScanFile_Photo | ScanFile_Video | ScanFile_Audio | ScanFile_Document
    }

    /// <summary>
    /// Carried by Callback_FileInfo: data2 points to one found file, data1 is the struct's size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct WSAR_ScanFileInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string fileId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string fileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string filePath;
        public Int64 fileSize;
        public UInt32 fileType;
        public int isDeleted;
        public int fileValid;
    }

    static class WsSdCardRecover
    {
        /// <summary>
        /// The 1 passed from InitRawRecovery is the only value used here.
        /// </summary>
        [DllImport("WdfAndroidSDRecoveryLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr WSSDREC_InitRecovery(Int32 trustLicense);
    }

    static class WsAndroidRecoveryRescue
    {
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_SetLogPath(string logPath);

        // Command it should been done on the Mainboard
        // include:
        // _DownloadRescueEnvironment, _InitRescueEnviroment, _DidDetectRecoveryDevice , don't use WSAR_InitRescueEnviroment, WSAR_DidDetectRecoveryDevice
        // but still need WSAR_IsRecoveryDeviceReady via thread
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_DownloadRescueEnviroment(string pConfig, WSAR_EVENT_CALLBACK callback);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_GetSupportDevices(IntPtr buffer, Int32 bufferLen, ref int count);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_DetectSamsungFlashableDevice();

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_AndroidFlashDeviceInfo(string deviceSerial, ref AndroidFlashDeviceInfo devInfo);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_GetFlashDeviceInfoByModel(string model, ref AndroidFlashDeviceInfo devInfo);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_InstallRescueEnviromentWithoutDriver(string deviceTag, WSAR_EVENT_CALLBACK callback, ref WSAR_DeviceDetails pDevice);

        /// <summary>
        /// Call this function to detect before call _IsRecoveryDeviceReady,
        /// </summary>
        /// <param name="deviceTag">optional</param>
        /// <returns></returns>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_InitRescueEnviroment(string deviceTag, WSAR_EVENT_CALLBACK callback, ref WSAR_DeviceDetails pDevice);

        /// <summary>
        /// Get recovery device, Call this function to detected before call _IsRecoveryDeviceReady
        /// </summary>
        /// <param name="serial"> at least 32 bytes.</param>
        /// <param name="bufLen"></param>
        /// <returns>-1, not find any recovery device</returns>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_GetRecoveryDevice(StringBuilder serial, Int32 bufLen);

        /// <summary>
        /// if the device is reday to use, call _GetRecoveryDevice first.
        /// </summary>
        /// <returns>#define WSAR_TRUE     1 #define WSAR_FALSE    0</returns>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSAR_IsRecoveryDeviceReady(string serial);

        //--------------------------------------------
        // Command it should been done on the Subboard, include:
        // WSAR_InitRawRecovery, WSAR_ScanFileSystem/WSAR_ScanDisk, WSAR_StopScanFileSystem/WSAR_SetScanFileType..., WSAR_SetScanTempPath,
        // WSAR_GetFileByFileID, WSAR_ClearTransferQueue, WSAR_UnInitRawRecovery
        // NOTE: if you use parameter "tempPath" and "disk" in _InitRawRecovery, unnecessary to call _SetScanTempPath.
        // NOTE: don't have to call _ClearTransferQueue if no transfer task left.
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr WSARW_InitRawRecovery(string deviceSerial);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_ScanDisk(IntPtr handle, OPE_CALLBACK callback);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_StopScanDisk(IntPtr handle);

        /// <summary>
        /// Set scan temp path.
        /// </summary>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_SetScanTempPath(IntPtr handle, string tempPath);

        /// <summary>
        /// Set scan file type.
        /// </summary>
        /// <returns>WSR_SUCCESS/WSR_INVALID_IP</returns>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_SetScanFileType(IntPtr handle, UInt32 nScanFileType);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_ClearTransferQueue(IntPtr handle);

        /// <summary>
        /// Call this function when then application exits!
        /// </summary>
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WSARW_UnInitRawRecovery(IntPtr handle);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void WSAR_ClearRescuePackage();

        //--------------------------------------------
        // Command it should been done on the Subboard, include:
        // Get files from phone
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_GetFileByFileID(IntPtr handle, String pFileID);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_GetPhoneDbFile(String serial, OPE_CALLBACK callback, string lpszDestPath);

        // unsuccessful: ret < 0
        // if the save file exists already, return ErrorCode_NoSpace
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_GetPhoneFile(String serial, OPE_CALLBACK callback, string srcpath, string dstpath);

        //-----------------------------------------------
        // Find WhatsApp backup db
        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_SearchWhatsAppAttachPath(String serial, IntPtr rootPath, int bufLen);

        [DllImport("WsAndroidRecoveryRescue.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSARW_GetLastModifiedFile(String serial, string path, string extFile, IntPtr buf, int bufLen);
    }

    static class WSAndroidDBRecovery
    {
        [DllImport("WSAndroidDBRecovery.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSDBRecoveryInitLog(string logFolder);

        [DllImport("WSAndroidDBRecovery.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSDBRecoveryInit(string configDBPath);

        [DllImport("WSAndroidDBRecovery.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int StopScan();

        [DllImport("WSAndroidDBRecovery.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UnInit();

        [DllImport("WSAndroidDBRecovery.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WSDBNormalScan(string srcPath, string savePath, DBScanType scanType, ScanProgressCallback callback);
    }
}
