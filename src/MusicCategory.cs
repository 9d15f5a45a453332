/*
 * Holds an int id and a title for one audio category; the long Id required by ILongIdKeyDataItem
 * throws NotSupportedException, so callers must use the int Id.
 */
using System;

namespace ZALRELIN.Device.Android.Broken
{
	internal class MusicCategory : ZALRELIN.Device.IAudioCategory
	{
		private int id;
		private string title;

		public MusicCategory(int id, string title)
		{
			this.id = id;
			this.title = title;
		}

		#region IAudioCategory Members

		public string Title
		{
			get { return title; }
		}

		public int Id
		{
			get { return id; }
		}

		#endregion

		#region ILongIdKeyDataItem Members

		long ZALRELIN.Device.ILongIdKeyDataItem.Id
		{
			get { throw new NotSupportedException(); }
		}

		#endregion
	}
}
