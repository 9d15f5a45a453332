// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    [Flags]
    public enum ConnectionOptions
    {
        None = 0
    }

    public enum DataItemAction
    {
        Add,
        Added,
        AttachmentAdded,
        AttachmentRemoved,
        Change,
        Delete,
        Insert,
        Remove,
        Removed
    }

    public enum DataItemState
    {
        Normal,
        Added,
        Commited,
        ContentChanged,
        Deleted,
        Dirty,
        Edit,
        Modified,
        Online,
        Original
    }

    [Flags]
    public enum DeviceCapacitabilities
    {
        CallLogManager = 0x1,
        ContactManager = 0x2,
        MusicManager = 0x4,
        PhotoManager = 0x8,
        RecoveryManager = 0x10,
        SmsManager = 0x20,
        VideoManager = 0x40
    }

    public enum DeviceConnectPrepareStatus
    {
        NoRequired,
        Required
    }

    public enum DeviceConnectionStatus
    {
        Connected,
        Disconnected,
        Connecting
    }

    public enum FileStreamAccess
    {
        Read,
        Write,
        ReadWrite
    }

    [Flags]
    public enum MediaAttributes
    {
        None = 0,
        Folder = 0x1,
        ReadOnly = 0x2,
        Takeable = 0x4,
        Trial = 0x8
    }

    [Flags]
    public enum MediaCapacitability
    {
        Backup = 0x1,
        CanBackup = 0x2,
        CanGetFullData = 0x4,
        CanGetMetaData = 0x8,
        CanGetThumbnail = 0x10,
        CanSupportMediaWrite = 0x20,
        Delete = 0x40,
        GetThumbnail = 0x80,
        GpsSupport = 0x100,
        Open = 0x200,
        Read = 0x400,
        SupportMediaWrite = 0x800,
        VideoSupport = 0x1000,
        Write = 0x2000
    }

    public enum MediaCategoryType
    {
        MyMusic,
        Picture,
        Video,
        Document
    }

    public enum MediaType
    {
        Unknown,
        AudioFile,
        ContactsTxt,
        Mp4,
        Picture,
        SmilTxt,
        Video,
        Audio,
        File
    }

    public enum MobilePlatformID
    {
        Android,
        Avi,
        BlackBerry,
        Broken
    }

    public enum MobileResLoadWay
    {
        Cached,
        Device
    }

    [Flags]
    public enum MobileResLoadWays
    {
        Broken = 0x1,
        ImportOnly = 0x2,
        ProgressiveRead = 0x4,
        SupportProgressiveRead = 0x8
    }

    [Flags]
    public enum MobileSyncMethods
    {
        None = 0,
        Combination = 0x1,
        List = 0x2,
        Manual = 0x4,
        ReadSaveLoad = 0x8,
        WriteCalc = 0x10,
        WriteClearAll = 0x20,
        All = Combination | List | Manual | ReadSaveLoad | WriteCalc | WriteClearAll
    }

    [Flags]
    public enum MobileSyncSupports
    {
        AllowLoad = 0x1,
        Backup = 0x2,
        BatchSync = 0x4,
        Get = 0x8,
        ManualSync = 0x10,
        Photo = 0x20,
        Put = 0x40,
        Read = 0x80,
        Recover = 0x100,
        SmartSync = 0x200,
        Write = 0x400
    }

    public enum PurposeOfPrepareLoad
    {
        Load,
        Backup
    }

    public enum PurposeOfPrepareSave
    {
        AddItem,
        Backup,
        Clear,
        ClearAll,
        Edit,
        GetItem,
        OverwriteSignalRes,
        Recover,
        SaveAll,
        Sort,
        Synchronize,
        UpdateSignalRes
    }

    [Flags]
    public enum RawScanFileType
    {
        Photo = 0x1,
        Video = 0x2,
        Audio = 0x4,
        Document = 0x8
    }

    public enum RawScanType
    {
        Quick,
        Deep
    }

    public enum StorageMountState
    {
        Mounted,
        Unmounted
    }

    public enum StoreMedium
    {
        Card,
        Database,
        DeviceStore,
        Disk,
        ExternalCard,
        Iternel,
        Phone
    }

    public enum SyncLoadKind
    {
        Cached,
        Device
    }

    public enum SyncResult
    {
        Success,
        Failed,
        Canceled,
        Succeed = Success,
        Succeeded = Success,
        Successfully = Success,
        Completed = Success
    }

    public enum SyncState
    {
        None,
        Complete,
        Completed,
        Error,
        Failed,
        Failure,
        Faulted,
        Loaded,
        Loading,
        NotLoaded,
        NotSynced,
        Saving,
        Started,
        Starting,
        Successfully,
        Synced,
        Syncing,
        Working
    }

    public enum WaitReadyState
    {
        Connected,
        Ready
    }
}
