// Stand-in for the host program's SDK (not the real SDK): only the members that the device module calls.
using System;
using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    public enum MediaFolderCategory
    {
        Backup,
        Camera,
        Library,
        PlayList,
        Recovery
    }

    public enum MediaFolderKind
    {
        Store
    }

    public enum PhotoOrientation
    {
        Unspecified,
        Rotate90
    }

    public enum PlaylistType
    {
        Normal,
        Smart
    }

    /// <summary>Tells what kind of media a file is from its extension.</summary>
    public static partial class MediaTypeHelper
    {
        static readonly string[] pictures = { "jpg", "jpeg", "gif", "png", "bmp", "tif", "tiff", "webp" };
        static readonly string[] videos = { "mp4", "3gp", "3g2", "avi", "wmv", "m4v", "mkv", "mov" };
        static readonly string[] audios = { "mp3", "aac", "m4a", "wma", "m4r", "m4b", "amr", "ogg", "wav", "flac" };

        /// <summary>The extension is taken with or without its dot, in any case.</summary>
        public static MediaType MediaTypeByExtension(string extension)
        {
            string ext = (extension ?? "").TrimStart('.').ToLowerInvariant();
            if (ext.Length == 0)
                return MediaType.Unknown;
            if (Array.IndexOf(pictures, ext) >= 0)
                return MediaType.Picture;
            if (Array.IndexOf(videos, ext) >= 0)
                return MediaType.Video;
            if (Array.IndexOf(audios, ext) >= 0)
                return MediaType.AudioFile;
            if (ext == "vcf")
                return MediaType.ContactsTxt;
            if (ext == "smil")
                return MediaType.SmilTxt;
            return MediaType.File;
        }

        /// <summary>From the MIME type's kind (image/, video/, audio/), else from its usual extension.</summary>
        public static MediaType MediaTypeByMimeType(string mimeType)
        {
            string mime = (mimeType ?? string.Empty).Trim().ToLowerInvariant();
            if (mime.Length == 0)
                return MediaType.Unknown;
            if (mime == "application/smil" || mime == "text/plain")
                return MediaType.SmilTxt;
            if (mime == "text/x-vcard" || mime == "text/vcard")
                return MediaType.ContactsTxt;
            if (mime.StartsWith("image/"))
                return MediaType.Picture;
            if (mime.StartsWith("video/"))
                return MediaType.Video;
            if (mime.StartsWith("audio/"))
                return MediaType.AudioFile;
            return MediaTypeByExtension(ZALRELIN.Common.MimeTypes.ExtensionByMimeType(mime));
        }
    }

    // Photos

    public partial interface IPhoto : IObjectIdKeyDataItem
    {
        string FileName { get; }
        long Size { get; }
        Stream Open(FileStreamAccess access, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
        IAsyncTask GetThumbnail(IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState);
    }

    public partial interface IPhotoList : IMobileList<IPhoto>
    {
        IPhoto Find(object id);
    }

    public partial interface IPhotoFolder : IObjectIdKeyDataItem
    {
        IPhotoList Items { get; }
        MediaFolderCategory Category { get; }
        string Path { get; }
        string Title { get; }
    }

    public partial interface IPhotoFolderList : IMobileList<IPhotoFolder>
    {
        IPhotoFolder CameraFolder { get; }
        IPhotoFolder Find(string path);
    }

    public partial interface IFavoriteFolders
    {
    }

    public partial interface IPhotoManager : IMobileResManager
    {
        IPhotoFolderList Folders { get; }
        event DataItemCommitEventHandler ContentItemCommited;
    }

    // Music and playlists

    public partial interface IPlayableMedia : IObjectIdKeyDataItem
    {
    }

    public partial interface IAudio : IPlayableMedia
    {
        string FileName { get; }
        long Size { get; }
        Stream Open(FileStreamAccess access, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
    }

    public partial interface IAudioList : IMobileList<IAudio>
    {
        IAudio Find(object id);
    }

    public partial interface IAudioCategory : ILongIdKeyDataItem
    {
        string Title { get; }
    }

    public partial interface IAudioCategoryList
    {
    }

    public partial interface IMediaCategoryManager
    {
    }

    public partial interface IPlaylistItem : IObjectIdKeyDataItem
    {
        object MediaId { get; }
        IPlayableMedia Media { get; set; }
    }

    public partial interface IPlaylistItems : IMobileList<IPlaylistItem>
    {
        IPlaylistItem Add(object mediaId);
    }

    public partial interface IPlaylist : IObjectIdKeyDataItem
    {
        string Title { get; }
        IPlaylistItems Items { get; }
    }

    public partial interface IPlaylists : IMobileList<IPlaylist>
    {
        IPlaylist Add(string name);
        IPlaylist Find(object id);
        IAsyncTask Save(SyncCompletedHandler completed, object userState);
    }

    public partial interface IPlaylistManager
    {
        IPlaylists Playlists { get; }
    }

    public partial interface IMusicManager : IPlaylistManager
    {
        IAudioList Musics { get; }
        event DataItemCommitEventHandler ContentItemCommited;
    }

    // Videos

    public partial interface IVideo : IPlayableMedia
    {
        string FileName { get; }
        long Size { get; }
        Stream Open(FileStreamAccess access, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
    }

    public partial interface IVideoList : IMobileList<IVideo>
    {
    }

    public partial interface IVideoFolder : IObjectIdKeyDataItem
    {
        IVideoList Items { get; }
        MediaFolderCategory Category { get; }
        string Path { get; }
        string Title { get; }
    }

    public partial interface IVideoFolderList : IMobileList<IVideoFolder>
    {
        IVideoFolder CameraFolder { get; }
        IVideoFolder Find(string path);
    }

    public partial interface IVideoManager : IMobileResManager
    {
        IVideoFolderList Folders { get; }
        event DataItemCommitEventHandler ContentItemCommited;
    }

    // App documents

    public partial interface IAppDocumentFile
    {
        IAppDocumentItem Owner { get; }
        string FileName { get; }
        string Path { get; }
        long Size { get; }
        Stream Open(FileStreamAccess mode, FileOptions options);
        IAsyncTask Get(IFileConsumer storage, SyncCompletedHandler completed, object userState);
    }

    public partial interface IAppDocumentFileList : IMobileList<IAppDocumentFile>
    {
        IAppDocumentFile Find(string path);
    }

    public partial interface IAppDocumentItem
    {
        string AppId { get; }
        string AppName { get; }
        IAppDocumentFileList Documents { get; }
    }

    public partial interface IAppDocumentList : IMobileList<IAppDocumentItem>
    {
        IAppDocumentItem Find(string appId);
    }

    public partial interface IAppDocumentManager
    {
        IAppDocumentList Apps { get; }
        event DataItemCommitEventHandler ContentItemCommited;
    }
}

namespace ZALRELIN.Device.Base
{
    /// <summary>One app whose documents are listed.</summary>
    public partial class BaseAppDocRecord : DataRecord
    {
        public string appid;
        public string appname;
        public string sandboxName;
        public string rootpath;
    }

    /// <summary>One document file of an app: its path on the phone and what it is.</summary>
    public partial class BaseAppDocumentFileRecord : DataRecord
    {
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public long FileSize { get; set; }
        public string MimeType { get; set; }
        public MediaType MediaType { get; set; }
        public StoreMedium StoreMedium { get; set; }
        public DateTime AddedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// A manager that is only read from the phone: Load runs the derived class's OnLoad on a task
    /// of its own and keeps the sync state.
    /// </summary>
    public abstract partial class BaseMobileReadSync : ReadSync, IMobileReadSync
    {
        protected BaseMobileReadSync()
        {
        }
    }
}
