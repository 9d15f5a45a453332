/*
 * Describes one photo by id, title, path, size and creation time, and tags a photo source as
 * Camera or AllPhotos.
 */
using System;

namespace ZALRELIN.Device.Android.Broken
{
    enum PhotoType
    {
        Camera,
        AllPhotos
    }

    interface IPhotoInfo
    {
        int Id { get; }

        string Title { get; }

        string Path { get; }

        long Size { get; }

        DateTime CreateTime { get; }
    }
}
