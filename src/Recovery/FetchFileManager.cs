/*
 * Queues recovered media for fetching through InteropBroken, sorted by size: files under
 * LargeFileSize are requested as soon as they are added, and larger ones wait until StartAllFetch
 * requests them smallest first. A priority request stops the SD scan, empties both pre-fetch
 * dictionaries and requests its file at once; while priority mode is on, AddPerFetchFile drops new
 * media. One callback delegate, created on the first AddPerFetchFile call and stored in
 * InteropBroken.fetchSDCallBack, reports completions and failures. The handlers decode the file
 * id, mark the matching media Success or Failed, and leave priority mode once no priority request
 * is pending.
 */
using System;
using ZALRELIN.Device.Android.Broken.Interop;
using System.Collections.Generic;
namespace ZALRELIN.Device.Android.Broken.Recovery
{
    class FetchFileManager
    {
        BrokenDevice device;
        /// <summary>
        /// Kept in a field so one delegate instance is created, reused and stays referenced after
        /// it is handed to InteropBroken.
        /// </summary>
        OPE_CALLBACK opeCallBack;
        private const int LargeFileSize = 33554432; // 32M=32*1024*1024=33554432
        /// <summary>
        /// Keyed by media Id; files of LargeFileSize or more, waiting for StartAllFetch.
        /// </summary>
        private Dictionary<string, IScanMedia> perLargeFileIDDict;
        /// <summary>
        /// Keyed by media Id; files below LargeFileSize, requested when they are added.
        /// </summary>
        private Dictionary<string, IScanMedia> perSmallFileIDDict;
        /// <summary>
        /// Keyed by media Id; user-requested files, each removed once its completion or failure
        /// arrives.
        /// </summary>
        private Dictionary<string, IScanMedia> priorityFileIDDict;
        /// <summary>
        /// Set by the first AddPriorityFetchFile and cleared only when priorityFileIDDict empties
        /// in a callback handler.
        /// </summary>
        private bool isPriority = false;

        public FetchFileManager(BrokenDevice device)
        {
            this.device = device;

            perLargeFileIDDict = new Dictionary<string, IScanMedia>();
            perSmallFileIDDict = new Dictionary<string, IScanMedia>();
            priorityFileIDDict = new Dictionary<string, IScanMedia>();
        }

        public void AddPerFetchFile(IScanMedia media)
        {
            // The callback is registered lazily, once, before the first request goes out.
            if (this.opeCallBack == null)
            {
                this.opeCallBack = new OPE_CALLBACK(this.OpeCallBack);
                InteropBroken.fetchSDCallBack = this.opeCallBack;
            }

            // In priority mode the media is neither queued nor fetched, so it must be added again
            // after priority mode ends.
            if (!isPriority)
            {
                // A size of 33554431 is fetched now; 33554432 is deferred to StartAllFetch.
                if (media.Size < LargeFileSize)
                {
                    // Duplicate ids are skipped, so a file is requested at most once while it
                    // stays in the dictionary.
                    if (!perSmallFileIDDict.ContainsKey(media.Id))
                    {
                        perSmallFileIDDict.Add(media.Id, media);
                        InteropBroken.FetchFileById(media.Id);
                    }
                }
                else
                {
                    if (!perLargeFileIDDict.ContainsKey(media.Id))
                    {
                        perLargeFileIDDict.Add(media.Id, media);
                    }
                }
            }
        }

        public void StartAllFetch()
        {
            // Values are copied into a list so they can be sorted without touching the dictionary.
            List<IScanMedia> largeFileMedias = new List<IScanMedia> (perLargeFileIDDict.Values);
            largeFileMedias.Sort(new AscendingSizeComparer());

            foreach (IScanMedia media in largeFileMedias)
            {
                // The large dictionary is never emptied on completion, so a repeated call requests
                // again only the files not yet marked Success.
                if (media.DownloadLocalType != DownloadStateType.Success)
                {
                    InteropBroken.FetchFileById(media.Id);
                }
            }
        }

        public void AddPriorityFetchFile(IScanMedia media)
        {
            if (!isPriority)
            {
                isPriority = true;
                // The scan stop and clearing run only on entry to priority mode; later priority
                // requests are simply added.
                InteropBroken.StopScanSD();

                // After clearing, completions for earlier pre-fetch files find no media here and
                // leave its state unchanged.
                perSmallFileIDDict.Clear();
                perLargeFileIDDict.Clear();
            }

            if (!priorityFileIDDict.ContainsKey(media.Id))
            {
                priorityFileIDDict.Add(media.Id, media);
                InteropBroken.FetchFileById(media.Id);
            }
        }

        /// <summary>
        /// Compares sizes in ascending order, so smaller large files are fetched first.
        /// </summary>
        private class AscendingSizeComparer : IComparer<IScanMedia>
        {
            public int Compare(IScanMedia x, IScanMedia y)
            {
                return x.Size.CompareTo(y.Size);
            }
        }

        /// <summary>
        /// Handles file completion and transfer failure; every other callback type is ignored, and
        /// 0 is always returned.
        /// </summary>
        int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            switch (type)
            {
                case Callback_Type.Callback_File:
                    FetchFileComplete(data1, data2);
                    break;
                case Callback_Type.Callback_TransferFileFail:
                    FetchFileFailed(data1, data2);
                    break;
            }

            return 0;
        }

        void FetchFileComplete(int data1, IntPtr data2)
        {
            // data1 is the byte length of the UTF-8 file id at data2.
            byte[] data = new byte[data1];
            System.Runtime.InteropServices.Marshal.Copy(data2, data, 0, data.Length);
            string fileId = System.Text.Encoding.UTF8.GetString(data);

            if (!string.IsNullOrEmpty(fileId))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Broken get file {0} complete", fileId));
                IScanMedia media = null;
                if (perLargeFileIDDict.ContainsKey(fileId))
                {
                    media = perLargeFileIDDict[fileId];
                }
                else if (perSmallFileIDDict.ContainsKey(fileId))
                {
                    media = perSmallFileIDDict[fileId];
                }
                
                // A priority entry overrides any pre-fetch match and is removed, so the same id
                // can be requested again later.
                if (priorityFileIDDict.ContainsKey(fileId))
                {
                    media = priorityFileIDDict[fileId];
                    priorityFileIDDict.Remove(fileId);

                    if (priorityFileIDDict.Count <= 0)
                    {
                        isPriority = false;
                    }
                }

                if (media != null)
                {
                    media.DownloadLocalType = DownloadStateType.Success;
                }
            }
        }

        void FetchFileFailed(int data1, IntPtr data2)
        {
            byte[] data = new byte[data1];
            System.Runtime.InteropServices.Marshal.Copy(data2, data, 0, data.Length);
            string fileId = System.Text.Encoding.UTF8.GetString(data);

            if (!string.IsNullOrEmpty(fileId))
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Broken get file {0} failed", fileId));
            }

            // Only priority entries are marked Failed; a failed pre-fetch file keeps its state, so
            // StartAllFetch requests a failed large file again.
            if (priorityFileIDDict.ContainsKey(fileId))
            {
                priorityFileIDDict[fileId].DownloadLocalType = DownloadStateType.Failed;
                priorityFileIDDict.Remove(fileId);

                if (priorityFileIDDict.Count <= 0)
                {
                    isPriority = false;
                }
            }
        }
    }
}
