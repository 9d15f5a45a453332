/*
 * Builds a JPEG thumbnail of a downloaded photo as an async task. OnWork first waits until the
 * device's fetch manager has brought the file down. It then decodes the file, scales it to the
 * requested size and writes it to the consumer's stream. A Failed download or any error in
 * reading, scaling or writing ends the work with false.
 */
using System;
using ZALRELIN.Device;
using System.Drawing;
using System.IO;
using ZALRELIN.Device.Android.Broken.Recovery;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// Holds everything OnWork needs, captured in the constructor, since the work runs later on the
    /// task.
    /// </summary>
    class ThumbnailTask : AsyncTask
    {
        private IFileConsumer storage;
        private Size resolution;
        private string filePath;
        private IScanMedia media;
        private BrokenDevice device;

        public ThumbnailTask(IScanMedia media, BrokenDevice device, string filePath, IFileConsumer storage, Size resolution, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.storage = storage;
            this.resolution = resolution;
            this.filePath = filePath;
            this.media = media;
            this.device = device;
        }
        /// <summary>
        /// Passed as the abort callback that GetThumbnailImage requires; returning false never asks
        /// it to stop.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }
        protected override bool OnWork(object workUserState)
        {
            bool result = false;
            // This waits with no time limit, re-queuing the fetch every 500 ms until the file is
            // present and marked Success, or the download is marked Failed.
            while (!File.Exists(this.filePath) || this.media.DownloadLocalType != DownloadStateType.Success)
            {
                if (this.media.DownloadLocalType == DownloadStateType.Failed)
                {
                    return false;
                }
                this.Sleep(500);
                // Each pass sleeps before queuing the file again, and uses AddPerFetchFile, where
                // Photo.Open uses AddPriorityFetchFile.
                this.device.FetchManager.AddPerFetchFile(this.media);
            }
            // The outer catch covers opening and decoding the file; an error there is swallowed
            // and the task reports false.
            try
            {
                using (FileStream photoStream = new FileStream(this.filePath, FileMode.Open))
                {
                    var image = Image.FromStream(photoStream);
                    Image thumb = null;
                    try
                    {
                        // The thumbnail gets exactly these dimensions. A size with a different
                        // ratio stretches the picture: 160 by 160 from a 4000 by 3000 photo is
                        // distorted, while 160 by 120 is not.
                        thumb = image.GetThumbnailImage(this.resolution.Width, this.resolution.Height, ThumbnailCallback, IntPtr.Zero);
                        using (Stream storageStream = this.storage.Create(FileOptions.SequentialScan))
                        {
                            thumb.Save(storageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                            thumb.Dispose();
                            image.Dispose();
                            // The result turns true only after the JPEG has been written; an
                            // exception while scaling or saving leaves it false after both images
                            // are disposed.
                            result = true;
                        }
                    }
                    catch (Exception)
                    {
                        if (thumb != null)
                        {
                            thumb.Dispose();
                        }
                        image.Dispose();
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
