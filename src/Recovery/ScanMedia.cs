namespace ZALRELIN.Device.Android.Broken.Recovery
{
    enum DownloadStateType
    {
        None,
        Success,
        Failed
    }

    enum FileValidLevel
    {
        Invalid,
        Valid
    }

    /// <summary>
    /// A file found by the SD scan: its id is the native file id, which fetching uses.
    /// </summary>
    interface IScanMedia
    {
        string Id { get; }

        string FileName { get; }

        long Size { get; }

        bool IsDeleted { get; }

        FileValidLevel FileValid { get; }

        DownloadStateType DownloadLocalType { get; set; }
    }

    class ScanMedia : IScanMedia
    {
        public string Id { get; set; }

        public string FileName { get; set; }

        public long Size { get; set; }

        public bool IsDeleted { get; set; }

        public FileValidLevel FileValid { get; set; }

        public string DeviceFilePath { get; set; }

        public DownloadStateType DownloadLocalType { get; set; }
    }
}
