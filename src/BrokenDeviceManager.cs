/*
 * Provides the static entry points for broken-device support: finding a device in recovery mode,
 * fetching the supported models from the native InteropBroken layer, and starting a
 * BrushDeviceTask. The task bodies run on AsyncTask and report their outcome through the bool they
 * return and through task.Result. BrushDeviceInfo parses the comma-separated model records that
 * fill SupportDevices, and can also be built from an AndroidFlashDeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Android.Broken.Interop;

namespace ZALRELIN.Device.Android.Broken
{
	[CLSCompliant(false)]
	public static class BrokenDeviceManager
	{
		static List<BrushDeviceInfo> supportDevices;
		/// <summary>
		/// Runs once before any member is first used, so the native log setup and the database
		/// check happen before any task is created.
		/// </summary>
		static BrokenDeviceManager()
		{
			InteropBroken.InitLog();
			InteropBroken.CheckDBUpdate();
		}
		public static AsyncTask GetSupportDevicesTask(SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask("GetSupportDevicesTask", ExecuteGetSupportDevices, completed, userState);
		}

		public static IAsyncTask GetBrushDeviceTask(BrushDeviceInfo brushInfo, SyncCompletedHandler completed, object userState)
		{
			BrushDeviceTask task = new BrushDeviceTask(brushInfo, completed, userState);
			task.Start();
			return task;
		}
		public static AsyncTask CheckRecoveryModeDeviceTask(SyncCompletedHandler completed, object userState)
		{
			return AsyncTask.NewTask("CheckRecoveryModeDeviceTask", ExecuteRecoveryModeDevice, completed, userState);
        }
        public static IMobileDevice MakeBrokenDevice(IDeviceConnection inconnection)
        {
            return new BrokenDevice(inconnection);
        }
		/// <summary>
		/// Asks the native layer whether a recovery-mode device is present, then searches the known
		/// Android USB devices for one whose device node has the same serial number. The first
		/// match becomes task.Result as a new BrokenDevice. Returns false when no device exists or
		/// none matches.
		/// </summary>
		static bool ExecuteRecoveryModeDevice(AsyncTask task)
		{
			bool result = false;
			string serial = string.Empty;
			if (InteropBroken.RecoveryModeDeviceExists(out serial))
			{
				foreach (IMobileDevice mobileDevice in Management.DeviceManager.Devices)
				{
					IDeviceConnection connection = mobileDevice.Connection;
				if (connection.DeviceInfo.OSPlatform == MobilePlatformID.Android && connection.DeviceInfo is IUSBDeviceBaseInfo)
				{
					IUSBDeviceBaseInfo deviceInfo = connection.DeviceInfo as IUSBDeviceBaseInfo;
					if (deviceInfo.DeviceNode != null && deviceInfo.DeviceNode.SerialNumber == serial)
					{
						task.Result = new BrokenDevice(connection);
						result = true;
						break;
					}
				}
				}

			}
			return result;
		}
		/// <summary>
		/// supportDevices is replaced only when the native list is non-empty, so a null or empty
		/// reply keeps the previous list, which is null before the first success. The result is
		/// true even if AddDeviceInfo rejects every entry.
		/// </summary>
		static bool ExecuteGetSupportDevices(AsyncTask task)
		{
			bool result = false;
			List<string> deviceInfos = InteropBroken.WSARGetSupportDevices();
			if (deviceInfos != null && deviceInfos.Count != 0)
			{
				supportDevices = new List<BrushDeviceInfo>();
				for (int i = 0; i < deviceInfos.Count; i++)
				{
					AddDeviceInfo(deviceInfos[i]);
				}
				result = true;
			}
			return result;
		}
		private static void AddDeviceInfo(string deviceInfo)
		{
			// Keeps only records with exactly six comma-separated fields; for example
			// "A,B,C,D,3,E" is kept and "A,B,C" is skipped.
			if (deviceInfo.IndexOf(',') == -1)
				return;
			if (deviceInfo.Split(',').Length != 6)
				return;
			supportDevices.Add(new BrushDeviceInfo(deviceInfo));
		}
		public static List<BrushDeviceInfo> SupportDevices { get { return BrokenDeviceManager.supportDevices; } }
	}

	public class BrushDeviceInfo
	{
		string deviceInfo;
		/// <summary>
		/// Fields map in order to Manufacturer, ProductName, Model, Carrier, OdinTag and DeviceTag,
		/// so "A,B,C,D,3,E" gives OdinTag 3. int.Parse throws FormatException if the fifth field is
		/// not an integer. Any other field count leaves the properties at their defaults and
		/// ToString returning null, while BrokenType is set to BlackScreen in every case.
		/// </summary>
		public BrushDeviceInfo(string deviceInfo)
		{
			string[] infos = deviceInfo.Split(',');
			if (infos.Length == 6)
			{
				this.deviceInfo = deviceInfo;
				Manufacturer = infos[0];
				ProductName = infos[1];
				Model = infos[2];
				Carrier = infos[3];
				OdinTag = int.Parse(infos[4]);
				DeviceTag = infos[5];
			}
			this.BrokenType = BrokenType.BlackScreen;
		}

		public string Manufacturer { get; set; }
		public string ProductName { get; set; }
		public string Model { get; set; }
		public string Carrier { get; set; }
		public int OdinTag { get; set; }
		public string DeviceTag { get; set; }
		public string DevicePSN { get; set; }
		public BrokenType BrokenType { get; set; }
		public override string ToString()
		{
			return deviceInfo;
		}
		public string brick_serial_number;
		public string brick_manufacturer;
		public string brick_model;
		public string brick_version;
		public string brick_build_dispaly_id;
		public string brick_product_name;
		public string brick_product_device;
		public string brick_product_board;
		public string brick_board_platform;
		/// <summary>
		/// Copies only the brick_ fields. The parsed properties and ToString stay at their
		/// defaults, and BrokenType is not set here.
		/// </summary>
		internal BrushDeviceInfo(AndroidFlashDeviceInfo androidFlashDeviceInfo)
		{
			this.brick_serial_number = androidFlashDeviceInfo.serial_number;
			this.brick_manufacturer = androidFlashDeviceInfo.manufacturer;
			this.brick_model = androidFlashDeviceInfo.model;
			this.brick_version = androidFlashDeviceInfo.version;
			this.brick_build_dispaly_id = androidFlashDeviceInfo.build_dispaly_id;
			this.brick_product_name = androidFlashDeviceInfo.product_name;
			this.brick_product_device = androidFlashDeviceInfo.product_device;
			this.brick_product_board = androidFlashDeviceInfo.product_board;
			this.brick_board_platform = androidFlashDeviceInfo.board_platform;
		}
	}
}
