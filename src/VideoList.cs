/*
 * Lists the videos of one folder; Add(ScanMedia) turns a scan result into a Video stored under the
 * device's scan save path.
 */
using System.IO;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
	internal class VideoList : DataItemList<Video, IVideo>, IVideoList
	{
		VideoFolder folder;

		public VideoList(VideoFolder folder)
		{
			this.folder = folder;
		}

		public IScanMedia Add(ScanMedia media)
		{
			Video video = new Video(folder);
			video.Id = media.Id;
			video.FileName = media.FileName;
			// The stored path uses the media Id without its extension, so Id "abc.mp4" becomes
			// ScanSavePath\abc.
			video.Path = Path.Combine(folder.Owner.Device.ScanSavePath, Path.GetFileNameWithoutExtension(media.Id));
			video.Size = media.Size;
			video.IsDeleted = media.IsDeleted;
			video.FileValid = media.FileValid;
			base.Add(video);
			return video;
		}

		public IVideo Add(string fileName)
		{
			return null;
		}

		public IVideo Add(string destFileName, MediaCategoryType category)
		{
			return null;
		}
	}
}
