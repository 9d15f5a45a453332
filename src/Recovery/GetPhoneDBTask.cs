/*
 * Runs as a background task that rebuilds the local database cache and scan-result folders and
 * asks the native library to pull the phone databases into the cache. OnWork returns true only if
 * that native call returns 0. Only then are the call-log and WhatsApp backup databases copied as
 * well, each best-effort with errors traced. GetFileFromDevice first tries the native file pull.
 * If that fails, it uses adb pull for device paths starting with "/" and File.Copy for any other
 * path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using ZALRELIN.Device.Android.Broken.Interop;
using Device = ZALRELIN.Device;
using Base = ZALRELIN.Device.Base;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Android.Broken.Recovery
{
    class GetPhoneDBTask : AsyncTask
    {
        BrokenDevice device;
        public GetPhoneDBTask(BrokenDevice device)
        {
            this.device = device;
        }

        protected override bool OnWork(object workUserState)
        {
            return DoGetPhoneDBFile();
        }

        bool DoGetPhoneDBFile()
        {           
            string dbSavePath = device.DBCacheResourcePath;
            string resultSavePath = device.ScanResultDBPath;

            try
            {
                // Both folders are deleted recursively so files from an earlier run cannot mix
                // with this one; any error is only traced and the task continues.
                if (Directory.Exists(dbSavePath))
                {
                    Directory.Delete(dbSavePath, true);
                }

                if (Directory.Exists(resultSavePath))
                {
                    Directory.Delete(resultSavePath, true);
                }

                if (!Directory.Exists(dbSavePath))
                {
                    Directory.CreateDirectory(dbSavePath);
                }

                if (!Directory.Exists(resultSavePath))
                {
                    Directory.CreateDirectory(resultSavePath);
                }
            }
            catch (Exception e)
            {
                Loger.Trace("GetPhoneDBTask " + e.ToString());
            }

            // These subfolders are created outside the try, so an IO error here escapes OnWork
            // instead of being traced.
            string callDBPath = Path.Combine(dbSavePath, "CallLog");         
            string waDBPath = Path.Combine(dbSavePath, "WhatsApp");           
            string contactPath = Path.Combine(dbSavePath, "Contact");

            Directory.CreateDirectory(contactPath);
            Directory.CreateDirectory(Path.Combine(dbSavePath, "SMS"));
            Directory.CreateDirectory(waDBPath);
            Directory.CreateDirectory(callDBPath);

            string serial = device.DeviceInfo.SerialNumber;
            // The call-log and WhatsApp pulls run only after the native database pull reports 0.
            if (InteropBroken.WSARWGetBrokenPhoneDbFile(serial, new OPE_CALLBACK(this.GetDBFileCallback), dbSavePath) == 0)
            {

                GetCallLogDB(serial, callDBPath, contactPath);
                GetPhoneWhatsAppBackupDB(serial, waDBPath);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts every callback by returning 0; -1 is returned only if an exception is caught.
        /// </summary>
        int GetDBFileCallback(Callback_Type callbackType, int data1, IntPtr data2)
        {
            try
            {
                return 0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[GetPhoneDBTask] - GetDBFileCallback: callbackType=" + callbackType +
                    ", Expetion: " + ex.Message + "\r\n" + ex.StackTrace);

                return -1;
            }
        }
        /// <summary>
        /// Pulls logs.db, falling back to calllog.db; if neither is found,
        /// the contact folder is copied in their place.
        /// </summary>
        void GetCallLogDB(string serial, string dstPath, string contactPath)
        {
            string srcPath = @"/data/data/com.sec.android.provider.logsprovider/databases/logs.db";
            GetFileFromDevice(serial, srcPath, dstPath);

            if (!File.Exists(Path.Combine(dstPath, "logs.db")))
            {
                srcPath = @"/data/data/com.sec.android.provider.logsprovider/databases/calllog.db";
                GetFileFromDevice(serial, srcPath, dstPath);

                if (!File.Exists(Path.Combine(dstPath, "calllog.db")))
                {
                    // The call-log folder is recreated empty so that it holds only the contact
                    // folder's contents.
                    if (Directory.Exists(dstPath))
                    {
                        FileUtils.SafeDeleteDirectory(dstPath, true, 2);
                    }
                    Directory.CreateDirectory(dstPath);

                    CopyFolder(contactPath, dstPath);
                }
            }
        }

        void GetPhoneWhatsAppBackupDB(string serial, string dstPath)
        {
            // The returned path goes to GetFileFromDevice, whose fallback chooses adb pull or
            // File.Copy by whether the path starts with "/".
            string srcPath = InteropBroken.GetWhatsappBackupDBFile(serial);            
            GetFileFromDevice(serial, srcPath, dstPath);
        }

        void GetFileFromDevice(string serial, string srcPath, string dstPath)
        {
            try
            {
                // The fallback runs only when the native pull returns nonzero and a serial is
                // present; a native success skips it.
                if (InteropBroken.WSARWGetPhoneFile(serial, null, srcPath, dstPath) != 0
                    && !string.IsNullOrEmpty(serial))
                {
                    if (srcPath.StartsWith("/"))
                    {
                        Trace.WriteLine(string.Format("ADB pull db: src={0}, dst={1}", srcPath, dstPath));
                        String output;
                        // Double quotes are removed from both paths so they cannot end the quoted
                        // arguments early; the adb output is not inspected.
                        AdbHelper.Execute(null, string.Format("pull \"{0}\" \"{1}\"", srcPath.Replace("\"", ""), dstPath.Replace("\"", "")), serial, out output);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Begin Copy from {0} to {1}", srcPath, dstPath));
                        // For example, source C:\tmp\a.db with an existing folder D:\out gives
                        // D:\out\a.db; File.Copy does not overwrite, so an existing target throws
                        // and is traced.
                        string copyTarget = Directory.Exists(dstPath) ? Path.Combine(dstPath, Path.GetFileName(srcPath)) : dstPath;
                        File.Copy(srcPath, copyTarget);
                        Trace.WriteLine("End Copy from PC");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[GetPhoneDBTask] - GetFileFromDevice Expetion: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies files, overwriting targets, then recurses into subfolders. It returns false if
        /// the source is missing or any IO error occurs, and files already copied stay. Results of
        /// the nested calls are not checked.
        /// </summary>
        private bool CopyFolder(string srcPath, string destPath)
        {
            bool result = false;
            if (!System.IO.Directory.Exists(srcPath))
            {
                return result;
            }
            try
            {
                if (!System.IO.Directory.Exists(destPath))
                {
                    System.IO.Directory.CreateDirectory(destPath);
                }

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileInfo[] fileInfos = dir.GetFiles();

                foreach (FileInfo f in fileInfos)
                {
                    f.CopyTo(System.IO.Path.Combine(destPath, f.Name), true);
                }
                
                DirectoryInfo[] subdirs = dir.GetDirectories();

                foreach (DirectoryInfo subdir in subdirs)
                {
                    this.CopyFolder(subdir.FullName, System.IO.Path.Combine(destPath, subdir.Name));
                }
                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }
}
