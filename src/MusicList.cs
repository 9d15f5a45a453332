/*
 * Holds the Music items of one MusicManager, building each from a ScanMedia and finding items by
 * exact Path or by string Id.
 */
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Conversion;
using ZALRELIN.Device.Android.Broken.Recovery;
using System.Drawing;

namespace ZALRELIN.Device.Android.Broken
{
	internal class MusicList : DataItemList<Music, IAudio>, IAudioList
	{
		private MusicManager owner;

		public MusicList(MusicManager owner)
		{
			this.owner = owner;
		}

		public MusicManager MusicManager
		{
			get { return owner; }
		}

		public IScanMedia Add(ScanMedia media)
		{
			Music music = new Music(this);
			music.FileName = media.FileName;
            // The stored path is the device's ScanSavePath joined with the media Id minus its
            // extension, so Id "12.mp3" is saved as "12" in that folder while FileName keeps the
            // scanned name.
            music.Path = Path.Combine(owner.Device.ScanSavePath,Path.GetFileNameWithoutExtension(media.Id));
            music.Id = media.Id;
			music.Size = media.Size;
            music.IsDeleted = media.IsDeleted;
            music.FileValid = media.FileValid;
            base.Add(music);
			return music;
		}

		public IAudio Add(string destFilePath)
		{
			return null;
		}

		public IAudio Add(string destFileName, MediaCategoryType category)
		{
			return null;
		}

		public IAudio Find(string path)
		{
			foreach (Music music in this)
			{
				if (music.Path == path)
					return music;
			}
			return null;
		}

		public IAudio Find(object id)
		{
			foreach (Music music in this)
			{
				// The id is cast to string, so a non-string id throws InvalidCastException.
				if (music.Id == (string)id)
					return music;
			}
			return null;
		}
	}
}
