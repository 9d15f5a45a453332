/*
 * Downloads a rescue environment for the picked device's tag, has the native library detect a
 * phone to flash, and installs the environment on it. Each stage sets Step before it runs. Any
 * stage that fails ends OnWork with false. On success, the serial the native side reports is
 * stored as the device's DevicePSN, the details are saved, and the same BrushDeviceInfo becomes
 * the task's Result.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// Flashes the rescue environment onto the phone: downloads it for the device's tag, finds the
    /// phone to flash, installs the environment and saves the flashed phone's details.
    /// </summary>
    class BrushDeviceTask : AsyncTask, IDetectBrushDeviceTask
    {
        BrushDeviceInfo brushInfo;
        WSAR_EVENT_CALLBACK eventCallback;

        public BrushDeviceTask(BrushDeviceInfo brushInfo, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.brushInfo = brushInfo;
        }

        public AndroidBrushDeviceStep Step { get; private set; }

        public int DetectDeviceNumber { get; private set; }

        protected override bool OnWork(object workUserState)
        {
            // The delegate is kept in a field so it stays referenced while native code holds the
            // callback; a delegate collected by the garbage collector would make the next native
            // call into it fail.
            eventCallback = new WSAR_EVENT_CALLBACK(OnEvent);

            Step = AndroidBrushDeviceStep.Download;
            if (!InteropBroken.WSARDownloadRescueEnviroment(brushInfo.DeviceTag, eventCallback))
            {
                return false;
            }

            Step = AndroidBrushDeviceStep.Brush;
            DetectDeviceNumber = InteropBroken.WSARDetectSamsungFlashableDevice();
            // Detection gives a count of phones; anything below one ends the task, so
            // DetectDeviceNumber is 0 or negative after such a failure.
            if (DetectDeviceNumber < 1)
            {
                return false;
            }

            WSAR_DeviceDetails details = new WSAR_DeviceDetails();
            // The install without a driver is tried first; the init call runs only when that
            // returns nonzero, and the task fails only when both return nonzero.
            if (InteropBroken.WSARInstallRescueEnviromentWithoutDriver(brushInfo.DeviceTag, eventCallback, ref details) != 0
                && InteropBroken.WSARInitRescueEnviroment(brushInfo.DeviceTag, eventCallback, ref details) != 0)
            {
                return false;
            }

            // The example program builds its USB connection from DevicePSN.
            brushInfo.DevicePSN = details.serial;
            ManagerBrushDeviceInfo.SaveBrushDeviceInfo(brushInfo);
            Result = brushInfo;
            return true;
        }

        /// <summary>
        /// Logs progress for download events that carry data and the event name for all others; it
        /// returns 0 for every event.
        /// </summary>
        int OnEvent(int eventType, IntPtr data)
        {
            if ((WSAR_EventType)eventType == WSAR_EventType.WSAR_Event_DownloadPackageProgress && data != IntPtr.Zero)
            {
                WSAR_Progress progress = (WSAR_Progress)Marshal.PtrToStructure(data, typeof(WSAR_Progress));
                Trace.WriteLine(string.Format("[BrushDeviceTask] download {0}/{1}", progress.current, progress.total));
            }
            else
            {
                Trace.WriteLine("[BrushDeviceTask] " + (WSAR_EventType)eventType);
            }
            return 0;
        }
    }
}
