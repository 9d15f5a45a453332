/*
 * Implements IAudioCategoryList over a private List<MusicCategory>, forwarding counting, indexing,
 * copying, enumeration and SyncRoot to that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;
namespace ZALRELIN.Device.Android.Broken
{
	internal class MusicCategoryList : IAudioCategoryList
	{
		List<MusicCategory> list;

		public MusicCategoryList()
		{
			list = new List<MusicCategory>();
		}

		public int Add(MusicCategory value)
		{
			// The index returned is the count before adding, so the first category gets 0 and the
			// third gets 2.
			int i = list.Count;

			list.Add(value);

			return i;
		}

		public void Clear()
		{
			list.Clear();
		}

		public void Remove(IAudioCategory value)
		{
			// The as cast turns any other IAudioCategory into null, so Remove and Contains then
			// act on a null entry instead of the given object.
			list.Remove(value as MusicCategory);
		}

		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		public IAudioCategory this[int index]
		{
			get { return list[index]; }
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)list).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public bool Contains(IAudioCategory value)
		{
			return list.Contains(value as MusicCategory);
		}

		public int Count
		{
			get { return list.Count; }
		}

		public bool IsSynchronized
		{
			get { return ((ICollection)list).IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return ((ICollection)list).SyncRoot; }
		}

		public IAudioCategory Find(string title)
		{
			throw new NotSupportedException();
		}
	}
}
