/*
 * Delivers one recovered media file to a consumer once it is available locally. OnWork polls every
 * 500 ms and re-submits the media as a priority fetch until the file exists with state Success, or
 * the state becomes Failed. It then copies the file through a FileProvider with a 524288-byte
 * chunk size, running that copy as a child task.
 */
using System.IO;

namespace ZALRELIN.Device.Android.Broken.Recovery
{
    class ReadFileTask : AsyncTask
    {
        private IScanMedia media;
        private IFileConsumer storage;
        private string filePath;
        private SyncCompletedHandler cache_completed;
        private object cache_userState;
        BrokenDevice device;

        public ReadFileTask(IScanMedia media, BrokenDevice device, string filePath, IFileConsumer storage, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.filePath = filePath;
            this.media = media;
            this.storage = storage;
            this.cache_completed = completed;
            this.cache_userState = userState;
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            bool result = false;

            {
                // Repeat submissions do not re-request the file while its id is still pending in
                // the priority dictionary, because duplicates are skipped there.
                while (media.DownloadLocalType != DownloadStateType.Failed)
                {
                    if (File.Exists(filePath) && media.DownloadLocalType == DownloadStateType.Success)
                    {
                        break;
                    }

                    device.FetchManager.AddPriorityFetchFile(media);
                    base.Sleep(500);
                }

                if (media.DownloadLocalType == DownloadStateType.Failed)
                {
                    result = false;
                }
                else
                {
                    // The cached handler and user state are passed on so the copy task reports
                    // completion to the same caller.
                    AsyncTask copyTask = new FileProvider(filePath).CopyToAsync(storage, 1024 * 512,
                                                                                cache_completed, cache_userState);

                    result = base.ExecuteTask(copyTask);
                }
            }
            return result;
        }
    }
}
