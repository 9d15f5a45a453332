// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
// Connections, configuration, logging, files, and the ADB helpers. The ADB helpers stand in for a
// phone on USB: they read the phone folder that BROKEN_PHONE_DIR names (see stubs/native/CONTRACT.md).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using ZALRELIN.Device;

namespace ZALRELIN.Device
{
    /// <summary>The USB identity of an Android device: its serial.</summary>
    public partial class USBDeviceBaseInfo : IUSBDeviceBaseInfo
    {
        public USBDeviceBaseInfo(string serialNumber)
        {
            DeviceNode = new USBDeviceNode(serialNumber);
        }

        public USBDeviceNode DeviceNode { get; private set; }
        public MobilePlatformID OSPlatform { get { return MobilePlatformID.Android; } }
        public string PSN { get { return DeviceNode.SerialNumber; } }
    }
}

namespace ZALRELIN.Device.Connection
{
    /// <summary>A USB connection, with the services that a device registers on it.</summary>
    public partial class USBDeviceConnection : IDeviceConnection
    {
        readonly USBDeviceBaseInfo deviceInfo;
        readonly Dictionary<Type, Func<object>> services = new Dictionary<Type, Func<object>>();

        public USBDeviceConnection(USBDeviceBaseInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            Status = DeviceConnectionStatus.Disconnected;
        }

        public IDeviceBaseInfo DeviceInfo { get { return deviceInfo; } }
        public DeviceConnectionStatus Status { get; protected set; }

        public virtual DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.Required;
        }

        protected virtual bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            return Status == DeviceConnectionStatus.Connected;
        }

        public virtual double ReadTransferRate { get { return 0; } }
        public virtual double WriteTransferRate { get { return 0; } }

        public void AddService(Type serviceType, object service)
        {
            lock (services)
                services[serviceType] = delegate() { return service; };
        }

        public void AddService<T>(Func<T> factory) where T : class
        {
            lock (services)
                services[typeof(T)] = delegate() { return factory(); };
        }

        public void RemoveService(Type serviceType)
        {
            lock (services)
                services.Remove(serviceType);
        }

        public object GetService(Type serviceType)
        {
            Func<object> factory;
            lock (services)
                if (!services.TryGetValue(serviceType, out factory))
                    return null;
            return factory();
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }
    }
}

namespace ZALRELIN.Configuration
{
    public static partial class BaseConfig
    {
        /// <summary>The application's data folder under the user's application data.</summary>
        public static string MyAppDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZALRELIN");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}

namespace ZALRELIN.Common
{
    public static partial class Loger
    {
        public static void Error(Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("[Error] " + ex);
        }

        public static void Error(string message)
        {
            System.Diagnostics.Trace.WriteLine("[Error] " + message);
        }

        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }

    public static partial class FileUtils
    {
        /// <summary>Deletes a folder, trying up to retries times; never throws.</summary>
        public static bool SafeDeleteDirectory(string path, bool recursive, int retries)
        {
            for (int i = 0; i < retries; i++)
            {
                try
                {
                    if (Directory.Exists(path))
                        Directory.Delete(path, recursive);
                    return true;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (UnauthorizedAccessException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            return false;
        }
    }

    public static partial class MimeTypes
    {
        static readonly string[,] map =
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "gif", "image/gif" },
            { "bmp", "image/bmp" }, { "mp3", "audio/mpeg" }, { "m4a", "audio/mp4" }, { "amr", "audio/amr" },
            { "ogg", "audio/ogg" }, { "wav", "audio/x-wav" }, { "mp4", "video/mp4" }, { "3gp", "video/3gpp" },
            { "avi", "video/x-msvideo" }, { "txt", "text/plain" }, { "smil", "application/smil" },
            { "vcf", "text/x-vcard" }, { "pdf", "application/pdf" }, { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" }, { "ppt", "application/vnd.ms-powerpoint" },
        };

        public static string MimeTypeByExtension(string extension)
        {
            string ext = (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
            for (int i = 0; i < map.GetLength(0); i++)
                if (map[i, 0] == ext)
                    return map[i, 1];
            return "application/octet-stream";
        }

        public static string MimeTypeByFileName(string fileName)
        {
            return MimeTypeByExtension(Path.GetExtension(fileName ?? string.Empty));
        }

        /// <summary>The extension without its dot, or an empty string for an unknown type.</summary>
        public static string ExtensionByMimeType(string mimeType)
        {
            string mime = (mimeType ?? string.Empty).ToLowerInvariant();
            for (int i = 0; i < map.GetLength(0); i++)
                if (map[i, 1] == mime)
                    return map[i, 0];
            return string.Empty;
        }
    }
}

namespace ZALRELIN.Conversion
{
    public partial class EPEncodeParams : IEncodeParams
    {
        public Size ScreenSize { get; private set; }
        public MediaType MediaType { get; private set; }
        public MobilePlatformID Platform { get; private set; }

        public static IEncodeParams Build(Size screenSize, MediaType mediaType, MobilePlatformID platform)
        {
            return new EPEncodeParams { ScreenSize = screenSize, MediaType = mediaType, Platform = platform };
        }

        public static IEncodeParams BuildAudioEncodeParams(MobilePlatformID platform)
        {
            return Build(Size.Empty, MediaType.AudioFile, platform);
        }
    }
}

namespace System.IO
{
    /// <summary>Path helpers for the phone's forward-slash paths.</summary>
    public static partial class UnixPath
    {
        public static string GetFileName(string path)
        {
            if (path == null)
                return null;
            int slash = path.LastIndexOfAny(new[] { '/', '\\' });
            return path.Substring(slash + 1);
        }

        public static string GetExtension(string path)
        {
            string name = GetFileName(path) ?? string.Empty;
            int dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot);
        }

        public static string GetExtensionWithoutDot(string path)
        {
            return GetExtension(path).TrimStart('.');
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            string name = GetFileName(path) ?? string.Empty;
            int dot = name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }
    }

    public static partial class StreamHelper
    {
        public static void CopyTo(Stream source, Stream target)
        {
            source.CopyTo(target);
        }
    }
}

namespace ZALRELIN.Device
{
    public partial interface IFileProvider
    {
    }

    public partial interface IFileConsumer
    {
        Stream Create(FileOptions options);
    }

    /// <summary>A file on this computer as a source.</summary>
    public partial class FileProvider : IFileProvider
    {
        readonly string path;

        public FileProvider(string path)
        {
            this.path = path;
        }

        public AsyncTask CopyToAsync(IFileConsumer storage, int bufferSize, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                using (Stream source = File.OpenRead(path))
                using (Stream target = storage.Create(FileOptions.SequentialScan))
                    source.CopyTo(target, bufferSize);
                return true;
            }, null, completed, userState);
        }
    }

    /// <summary>A file on this computer as a target.</summary>
    public partial class FileConsumer : IFileConsumer
    {
        readonly string path;

        public FileConsumer(string path)
        {
            this.path = path;
        }

        public Stream Create(FileOptions options)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, options);
        }
    }

    /// <summary>The phone that BROKEN_PHONE_DIR names, as ADB sees it.</summary>
    static class AdbPhone
    {
        public static string Resolve(string serial, string devicePath)
        {
            string folder = Environment.GetEnvironmentVariable("BROKEN_PHONE_DIR");
            if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, "phone.prop")))
                throw new IOException("no phone is connected");
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "phone.prop")))
                if (line.StartsWith("serial=") && line.Substring(7).Trim() != serial)
                    throw new IOException("device '" + serial + "' not found");
            return Path.Combine(folder, devicePath.TrimStart('/'));
        }
    }

    /// <summary>Reads one file of the phone.</summary>
    public partial class ADBFileStream : FileStream
    {
        public ADBFileStream(string serial, string devicePath)
            : base(AdbPhone.Resolve(serial, devicePath), FileMode.Open, FileAccess.Read)
        {
        }
    }

    public static partial class ADBFileHelper
    {
        /// <summary>A task, not started, that copies a phone file into the storage.</summary>
        public static IAsyncTask PullFile(string serial, string devicePath, IFileConsumer storage, bool overwrite,
            SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(delegate(AsyncTask task, object state)
            {
                using (Stream source = new ADBFileStream(serial, devicePath))
                using (Stream target = storage.Create(FileOptions.SequentialScan))
                    source.CopyTo(target);
                return true;
            }, null, completed, userState);
        }
    }

    public static partial class AdbHelper
    {
        /// <summary>
        /// Runs an adb command for the device. Only "pull SRC DST" is known here; it returns 0 on
        /// success, like adb's exit code.
        /// </summary>
        public static int Execute(object owner, string arguments, string serial, out string output)
        {
            Match pull = Regex.Match(arguments, "^pull \"([^\"]*)\" \"([^\"]*)\"$");
            if (!pull.Success)
            {
                output = "unknown command";
                return 1;
            }
            try
            {
                string source = AdbPhone.Resolve(serial, pull.Groups[1].Value);
                string target = pull.Groups[2].Value;
                if (Directory.Exists(target))
                    target = Path.Combine(target, Path.GetFileName(source));
                File.Copy(source, target, true);
                output = "1 file pulled";
                return 0;
            }
            catch (Exception ex)
            {
                output = ex.Message;
                return 1;
            }
        }
    }
}
