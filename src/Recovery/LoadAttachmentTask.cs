/*
 * Runs as a background task that copies one attachment from the phone into savePath with the
 * native WSARWGetPhoneFile call. OnWork creates the folder, starts the transfer and, if the call
 * returns 0, waits in WaitDone before reporting true. The transfer callback fires the completion
 * handler when the file notice arrives.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken.Interop;
using Base = ZALRELIN.Device.Base;
using Diagnostics = System.Diagnostics;
using IO = System.IO;
namespace ZALRELIN.Device.Android.Broken.Recovery
{
    class LoadAttachmentTask : AsyncTask
    {
        string savePath;
        string serial;
        string attachPath;

        internal LoadAttachmentTask(string attachPath, string serial, string savePath, SyncCompletedHandler callback, object userState)
            : base(callback, userState)
        {
            this.attachPath = attachPath;
            this.serial = serial;
            this.savePath = savePath;
        }

        protected override bool OnWork(object userState)
        {
            try
            {
                if (!IO.Directory.Exists(savePath))
                {
                    IO.Directory.CreateDirectory(savePath);
                }
                // An empty attachment path or a nonzero native result returns false without
                // waiting.
                if (!string.IsNullOrEmpty(attachPath) &&
                    InteropBroken.WSARWGetPhoneFile(serial, new OPE_CALLBACK(OpeCallBack), attachPath, savePath) == 0)
                {
                    WaitDone();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Trace.WriteLine("[LoadAttachmentTask] - OnWork Expetion: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the task is always marked
                // complete.
                base.Complete();
            }
        }

        /// <summary>
        /// Only Callback_File has an effect; begin, finish and progress notices are ignored, and 0
        /// is returned in every case.
        /// </summary>
        int OpeCallBack(Callback_Type type, int data1, IntPtr data2)
        {
            switch (type)
            {
                case Callback_Type.Callback_File:
                    this.FireCompleted();
                    break;
                case Callback_Type.Callback_Begin:
                    break;
                case Callback_Type.Callback_Finish:
                    
                    break;

                case Callback_Type.Callback_Progress:
                    
                    break;
            }

            return 0;
        }
    }
}
