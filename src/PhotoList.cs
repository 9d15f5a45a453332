/*
 * Holds the photos of one folder and turns scan results into Photo items. Only the ScanMedia
 * overload of Add creates a photo; the other two overloads return null.
 */
using System;
using ZALRELIN.Device;
using System.IO;

namespace ZALRELIN.Device.Android.Broken
{
	class PhotoList : DataItemList<Photo, IPhoto>,IPhotoList
	{
		#region construct
		public PhotoList(PhotoFolder folder)
		{
			this.folder = folder;
		}
		#endregion
		#region IPhotoList Members


		public IPhoto Find(object id)
		{
			foreach (Photo p in this)
			{
                // The id is cast to string, so an id of any other type throws
                // InvalidCastException. The match is exact and case-sensitive.
                if (p.Id == (string)id)
					return p;
			}
			return null;
		}

		public IPhoto Add(string fileName)
		{
			return null;
		}
        public ZALRELIN.Device.Android.Broken.Recovery.IScanMedia Add(ZALRELIN.Device.Android.Broken.Recovery.ScanMedia media)
        {
            Photo photo = new Photo(folder, PhotoType.Camera);
            photo.Id = media.Id;
            photo.FileName = media.FileName;
            // The local path is the scan save path plus the media id without its extension: id
            // "1234.jpg" with save path "C:\scan" gives "C:\scan\1234".
            photo.Path = System.IO.Path.Combine(folder.PhotoManager.Device.ScanSavePath, System.IO.Path.GetFileNameWithoutExtension(media.Id));
            photo.Size = media.Size;
            photo.IsDeleted = media.IsDeleted;
            photo.FileValid = media.FileValid;
            base.Add(photo);
            return photo;
        }
		public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
		{
			return null;
		}
		#endregion
		#region private members
		private PhotoFolder folder;
		#endregion
	}
}
