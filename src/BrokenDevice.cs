/*
 * Presents a damaged Android device as an IMobileDevice whose data comes from recovered phone
 * databases rather than from a live connection. The constructor builds its own BrokenConnection
 * and registers this instance, plus deferred WhatsApp and recovery managers, as services on it.
 * Each data manager is created on first read and kept, and many other feature properties throw
 * NotSupportedException. The manager loaders first fetch the phone database through the single
 * shared GetPhoneDBTask. They then run a per-type scan task from GetScanDBTask and read its result
 * database from the fixed paths under the application data folder. ScanSavePath settles the
 * SD-card scan folder once per instance and writes it to a small info file so later runs reuse it.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken.Recovery;
using ZALRELIN.Configuration;
using System.Drawing;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken
{
    class BrokenDevice : IMobileDevice
    {
        /// <summary>
        /// Built from the incoming connection's device info; Connection returns this object, not
        /// the connection passed to the constructor, and services are registered here.
        /// </summary>
        private BrokenConnection connection;
        private DeviceInfo deviceinfo;
        private FetchFileManager fetchManager;
        private PhotoManager photoManager;
        private MusicManager musicManager;
        private VideoManager videoManager;
        private RecoveryManager recoveryManager;
        private AppDocumentManager appDocumentManager;
        private ContactManager contactManager;
        private CallManager calllogManager;
        private SMSManager smsManager;
        private WhatsappManager whatsappManager;
        private ScanSDFileTask scanSDTask;
        private StorageSpaceInfos storageSpaceInfos;

        /// <summary>
        /// Empty means not yet settled; ScanSavePath fills it from the info file or by searching
        /// the drives.
        /// </summary>
        private string scanSavePath = string.Empty;
        //默认为全部扫描
        private RawFileScanType scanfileType = RawFileScanType.All;
        /// <summary>
        /// Guards only the creation of fetchManager and scanSDTask; the other lazy getters take no
        /// lock.
        /// </summary>
        private object lockObj = new object();

        public BrokenDevice(IDeviceConnection inconnection)
        {
            // The cast throws InvalidCastException when the incoming connection's DeviceInfo is
            // not a USBDeviceBaseInfo.
            connection = new BrokenConnection((USBDeviceBaseInfo)inconnection.DeviceInfo);
            // Any existing IMobileDevice registration is removed before this instance is added, so
            // the connection resolves to this device.
            connection.RemoveService(typeof(IMobileDevice));
            connection.AddService(typeof(IMobileDevice), this);
            // Registering delegates defers construction: the WhatsApp and recovery managers are
            // built through their lazy properties only when the service is first requested, and
            // later requests get the same instance.
            connection.AddService<IWhatsappManager>(delegate()
                {
                    return WhatsappManager;
                });
            connection.AddService<IRecoveryManager>(delegate()
            {
                return RecoveryManager;
            });  
            // Wraps the new connection's device info, the same object that was cast above.
            deviceinfo = new DeviceInfo(connection.DeviceInfo);
            // The native DB recovery engine is uninitialised here and initialised again in
            // GetScanDBTask before the first scan.
            InteropBroken.UnInitDBRecovery();
        }

        #region  IDisposable 成员

        /// <summary>
        /// Nothing is released here; neither the connection nor any manager is disposed.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
        #region IMobileDevice 成员

        public IDeviceInfo DeviceInfo
        {
            get { return deviceinfo; }
        }

        IDeviceConnection IMobileDevice.Connection
        {
            get { return Connection; }
        }
        public IDeviceConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Only these flags are reported; properties for features outside this set mostly throw
        /// NotSupportedException.
        /// </summary>
        public DeviceCapacitabilities Capacitabilities
        {
            get { return DeviceCapacitabilities.PhotoManager | DeviceCapacitabilities.ContactManager
                | DeviceCapacitabilities.CallLogManager | DeviceCapacitabilities.SmsManager
                | DeviceCapacitabilities.MusicManager | DeviceCapacitabilities.VideoManager
                 |DeviceCapacitabilities.RecoveryManager; }
        }

        public IFileManager FileManager
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Created on first read and reused; the IRecoveryManager service delegate returns this
        /// same instance.
        /// </summary>
        public RecoveryManager RecoveryManager
        {
            get
            {
                if (recoveryManager == null)
                {
                    recoveryManager = new RecoveryManager(this);
                }
                return recoveryManager;
            }
        }

        /// <summary>
        /// Reports true without checking anything on the device.
        /// </summary>
        public bool IsStorageExists
        {
            get { return true; }
        }

        public IDaemonManager DaemonManager
        {
            get { throw new NotSupportedException(); }
        }

        public IDeviceSettings Settings
        {
            get { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Returns null rather than throwing, so callers must handle a missing statistics object.
        /// </summary>
        public IDataStatistics Statistics
        {
            get { 
                return null;
            }
        }

        /// <summary>
        /// Created on first read with this device and reused afterwards.
        /// </summary>
        public IStorageSpaceInfos StorageInfos
        {
            get
            {
                if (storageSpaceInfos == null)
                {
                    storageSpaceInfos = new StorageSpaceInfos(this);
                }
                return this.storageSpaceInfos; 
            }
        }

        public ContactManager ContactManager
        {
            get
            {
                if (contactManager == null)
                {
                    contactManager = new ContactManager(this);
                }
                return contactManager;
            }
        }

        IContactManager IMobileDevice.ContactManager
        {
            get { return ContactManager; }
        }

        public ISmsManager SmsManager
        {
            get
            {
                if (smsManager == null)
                {
                    smsManager = new SMSManager(this);
                }
                return smsManager;
            }
        }
        IPhotoManager IMobileDevice.PhotoManager
        {
            get { return PhotoManager; }
        }
        public PhotoManager PhotoManager
        {
            get
            {
                if (photoManager == null)
                {
                    photoManager = new PhotoManager(this);
                }
                return photoManager;
            }
        }

        IMusicManager IMobileDevice.MusicManager
        {
            get { return MusicManager; }
        }
        public MusicManager MusicManager
        {
            get
            {
                if (musicManager == null)
                {
                    musicManager = new MusicManager(this);
                }
                return musicManager;
            }
        }
        IVideoManager IMobileDevice.VideoManager
        {
            get { return VideoManager; }
        }
        public VideoManager VideoManager
        {
            get
            {
                if (videoManager == null)
                {
                    videoManager = new VideoManager(this);
                }
                return videoManager;
            }
        }

        public IAppManager AppManager
        {
            get { throw new NotSupportedException(); }
        }

        public IMediaLibManager MediaManager
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Building the CallManager also builds its empty CallItemList, so the first read creates
        /// both.
        /// </summary>
        public ICallManager CallManager
        {
            get
            {
                if (calllogManager == null)
                {
                    calllogManager = new CallManager(this);
                }
                return calllogManager;
            }
        }

        public IBlockedListManager BlockedListManager
        {
            get { throw new NotSupportedException(); }
        }

        public ICalendarManager CalendarManager
        {
            get { throw new NotSupportedException(); }
        }

        public IAlarmClockManager AlarmManager
        {
            get { throw new NotSupportedException(); }
        }

        public IBrowserMarkManager BrowserMarkManager
        {
            get { throw new NotSupportedException(); }
        }

        public IBrowserHistoryManager BrowserHistoryManager
        {
            get { throw new NotSupportedException(); }
        }

        public INotesManager NotesManager
        {
            get { throw new NotSupportedException(); }
        }

        public IRingtoneManager RingtoneManager
        {
            get { throw new NotSupportedException(); }
        }

        public IRecordingManager RecordingManager
        {
            get { throw new NotSupportedException(); }
        }

        public IVoicemailManager VoicemailManager
        {
            get { throw new NotSupportedException(); }
        }

        public IReminderManager ReminderManager
        {
            get { throw new NotSupportedException(); }
        }

        IAppDocumentManager IMobileDevice.AppDocumentManager
        {
            get { return AppDocumentManager; }
        }
        public AppDocumentManager AppDocumentManager
        {
            get
            {
                if (appDocumentManager == null)
                {
                    appDocumentManager = new AppDocumentManager(this);                    
                }
                return appDocumentManager;
            }
        }

        /// <summary>
        /// Same instance that the IWhatsappManager service delegate hands out.
        /// </summary>
        public IWhatsappManager WhatsappManager
        {
            get 
            {
                if (whatsappManager == null)
                {
                    whatsappManager = new WhatsappManager(this);                    
                }
                return whatsappManager;
            }
        }

        public IWeChatManager WeChatManager
        {
            get { throw new NotSupportedException(); }
        }

        public IAppListManager AppListManager
        {
            get { throw new NotSupportedException(); }
        }

        public Bitmap GetScreenshot()
        {
            throw new NotSupportedException();
        }
        #endregion
        #region 本类自定义
       
        /// <summary>
        /// Probes write access by creating and then deleting a GUID-named folder inside dirPath; a
        /// successful probe leaves nothing behind, and any exception, such as access denied or
        /// read-only media, gives false.
        /// </summary>
        bool IsCanWrite(string dirPath)
        {
            //开启临时目录权限测试
            //直接检测Data目录失效，因为C盘有可能是不可恢复的C盘还原硬盘或网络硬盘
            bool result = true;
            try
            {
                string grantTestDir = Path.Combine(dirPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(Path.Combine(dirPath, grantTestDir));
                Directory.Delete(grantTestDir);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Picks the fixed, ready, writable drive with the most free space. The comparison is
        /// strict, so ties keep the drive enumerated first and a drive with zero free bytes is
        /// never chosen. Example: C: with 20 GB free and D: with 80 GB free gives D:\ScanSDCard and
        /// true. With no qualifying drive the result is false.
        /// </summary>
        bool GetMaxDrive(out string maxDrivePath)
        {
            //获取最大分区
            long maxFreeSpace = 0;
            
            string maxPath = string.Empty;
            bool result = false;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady && IsCanWrite(drive.Name)
                    && drive.TotalFreeSpace > maxFreeSpace)
                {
                    maxFreeSpace = drive.TotalFreeSpace;
                    maxPath = drive.Name;
                    result = true;
                }
            }
            // The ScanSDCard folder is created and marked hidden only when it does not exist yet.
            maxDrivePath = Path.Combine(maxPath, "ScanSDCard");
            if (!Directory.Exists(maxDrivePath))
            {
                Directory.CreateDirectory(maxDrivePath);
                File.SetAttributes(maxDrivePath, FileAttributes.Hidden);
            }
            return result;
        }

        /// <summary>
        /// Resolution order: the cached field, then the ScanSDCardPathInfo file, then the largest
        /// writable drive, then the ScanSDCard folder in application data. Any value found by
        /// search is written back to the file.
        /// </summary>
        internal string ScanSavePath
        {
            get
            {
                if (!string.IsNullOrEmpty(scanSavePath))
                {
                    return scanSavePath;
                }
                string pathInfoFile = Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo");
                if (File.Exists(pathInfoFile))
                {
                    // The file's text is used as it is, with no trimming or existence check.
                    scanSavePath = File.ReadAllText(pathInfoFile);
                }
                if (string.IsNullOrEmpty(scanSavePath))
                {
                    string maxDrive = string.Empty;
                    if (GetMaxDrive(out maxDrive))
                    {
                        scanSavePath = maxDrive;
                    }
                    else
                    {
                        scanSavePath = Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCard");
                    }
                    // Persisting the choice keeps later sessions on the same folder even if drive
                    // free space changes.
                    File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), scanSavePath);
                }
                return scanSavePath;
            }
            // Replaces both the cached value and the info file without checking that the path
            // exists.
            set
            {
                scanSavePath = value;
                File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), scanSavePath);
               
            }
        }

        /// <summary>
        /// Creation happens under lockObj, so concurrent first readers get one shared
        /// FetchFileManager.
        /// </summary>
        internal FetchFileManager FetchManager
        {
            get
            {
                lock (lockObj)
                {
                    if (fetchManager == null)
                    {
                        fetchManager = new FetchFileManager(this);
                    }
                    return fetchManager;
                }
            }
        }

        /// <summary>
        /// Resolves to DBCache\Resource under the application data folder and is recomputed on
        /// every read.
        /// </summary>
        internal string DBCacheResourcePath
        {
            get {                
                return Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "DBCache"), "Resource");
            }
        }

        /// <summary>
        /// Root folder for per-type scan results; the contact, call log, SMS and WhatsApp paths
        /// below are subfolders of it.
        /// </summary>
        internal string ScanResultDBPath
        {
            get
            {
                return Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "DBCache"), "ScanResult");
            }
        }

        /// <summary>
        /// Contact scan result that ContactManager.ParseDB opens.
        /// </summary>
        internal string ScanContactDBPath
        {
            get 
            {
                return Path.Combine(Path.Combine(ScanResultDBPath, "Contact"), "contacts2.db");
            }
        }

        /// <summary>
        /// The call log scan's calllog.db, beside the logs.db of ScanLogsDBPath, the fallback that
        /// CallItemList uses when this file is absent.
        /// </summary>
        internal string ScanCallsDBPath
        {
            get 
            {
                return Path.Combine(Path.Combine(ScanResultDBPath, "CallLog"), "calllog.db");
            }
        }

        /// <summary>
        /// Read with the table name "logs" when calllog.db is missing.
        /// </summary>
        internal string ScanLogsDBPath
        {
            get
            {
                return Path.Combine(Path.Combine(ScanResultDBPath, "CallLog"), "logs.db");
            }
        }

        /// <summary>
        /// SMS scan result database in the SMS subfolder.
        /// </summary>
        internal string ScanSMSDBPath
        {
            get 
            {
                return Path.Combine(Path.Combine(ScanResultDBPath, "SMS"), "mmssms.db");
            }
        }

        /// <summary>
        /// WhatsApp scan result database in the WhatsApp subfolder.
        /// </summary>
        internal string ScanWhatsAppDBPath
        {
            get
            {
                return Path.Combine(Path.Combine(ScanResultDBPath, "WhatsApp"), "msgstore.db");
            }
        }

        /// <summary>
        /// Built once under lockObj with the scan type current at that moment, which is All as
        /// initialised above.
        /// </summary>
        internal ScanSDFileTask ScanSDTask
        {
            get
            {
                lock (lockObj)
                {
                    if (scanSDTask == null)
                    {
                        scanSDTask = new ScanSDFileTask(this, scanfileType);
                    }
                    return scanSDTask;
                }
            }
        }


        /// <summary>
        /// The native engine is initialised with the current config file before the first task is
        /// built. WhatsApp scans get their own task type; every other scan type shares ScanDBTask.
        /// </summary>
        internal AsyncTask GetScanDBTask(DBScanType scanType)
        {
            InteropBroken.InitDBRecovery(UpdateConfigerDBTask.DBConfigFile);
            if (scanType != DBScanType.WhatsApp)
                return new ScanDBTask(this, scanType);
            else
                return new ScanWhatsAppDBTask(this,scanType);
        }

        /// <summary>
        /// Plain holder with no default; it stays null until something assigns it.
        /// </summary>
        private BrushDeviceInfo brushDeviceInfo;
        internal BrushDeviceInfo BrushDeviceInfo
        {
            get { return brushDeviceInfo; }
            set { brushDeviceInfo = value; }
        }
        #endregion

        /// <summary>
        /// One task per device, shared by the call log and contact loaders, which run it only while
        /// IsSuccessCompleted is false, so a failed fetch is retried on the next load.
        /// </summary>
        private GetPhoneDBTask getPhoneDBtask;
        internal GetPhoneDBTask LoadPhoneDBtask
        {
            get
            {
                if (getPhoneDBtask == null)
                {
                    getPhoneDBtask = new GetPhoneDBTask(this);
                }
                return getPhoneDBtask;
            }
        }
    }
}
