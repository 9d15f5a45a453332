/*
 * Wraps a USB connection to a device in recovery mode so that it always appears connected. The
 * constructor, the prepare check and the wait-ready step each set Status to Connected, and no
 * preparation is requested.
 */
using System;
using ZALRELIN.Device.Connection;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// 对USB恢复模式下设备的一种链接封装
    /// </summary>
    internal class BrokenConnection : USBDeviceConnection
    {
        public BrokenConnection(USBDeviceBaseInfo usbBaseInfo)
            : base(usbBaseInfo)
        {
            Status = DeviceConnectionStatus.Connected;
        }

        public override DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            Status = DeviceConnectionStatus.Connected;
            return DeviceConnectPrepareStatus.NoRequired;
        }
        protected override bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options)
        {
            Status = DeviceConnectionStatus.Connected;
            return true;
        }
        public override double ReadTransferRate
        {
            get
            {
                // A fixed 30*1024*1024 = 31,457,280 is reported for both the read rate and the
                // write rate.
                return 30*1024*1024;
            }
        }

        public override double WriteTransferRate
        {
            get
            {
                return 30*1024*1024;
            }
        }
    }
}
