/*
 * Tests a device made for a TestPhone in recovery mode. It must answer as its own IMobileDevice
 * service, expose its managers as services, report the phone's serial, and load memory, card and
 * external card sizes. The second test deletes the saved ScanSDCardPathInfo file first, then
 * checks that loading storage writes the path of an existing ScanSDCard folder into it.
 */
using System.IO;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void MakeBrokenDeviceServesItselfAndFillsStorageFromTheScanFolderDrive()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IMobileDevice device = phone.Open();

                Assert.Same(device, device.Connection.GetService<IMobileDevice>());
                Assert.Same(device.WhatsappManager, device.Connection.GetService<IWhatsappManager>());
                Assert.NotNull(device.Connection.GetService<IRecoveryManager>());
                Assert.Equal(TestPhone.Serial, device.DeviceInfo.SerialNumber);

                TestPhone.Run(device.StorageInfos.Load(null, null));
                foreach (IStorageSpaceInfo space in new[] { device.StorageInfos.Memory, device.StorageInfos.Card, device.StorageInfos.ExternalCard })
                {
                    Assert.True(space.Total > 0);
                    // For each of the three spaces, Used must equal Total minus Available.
                    Assert.Equal(space.Total - space.Available, space.Used);
                }
            }
        }

        [Fact]
        public void WithoutASavedScanPathTheChosenOneIsSavedToScanSDCardPathInfo()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                string pathInfo = Path.Combine(ZALRELIN.Configuration.BaseConfig.MyAppDataPath, "ScanSDCardPathInfo");
                // Removing the file sets up the case with no saved path. File.Delete does nothing
                // if the file is already absent.
                File.Delete(pathInfo);

                TestPhone.Run(phone.Open().StorageInfos.Load(null, null));
                string chosen = File.ReadAllText(pathInfo);
                try
                {
                    Assert.Equal("ScanSDCard", Path.GetFileName(chosen));
                    Assert.True(Directory.Exists(chosen));
                }
                finally
                {
                    // The folder is removed only when it is empty, so files that were already in
                    // it are never deleted.
                    if (Directory.GetFileSystemEntries(chosen).Length == 0)
                        Directory.Delete(chosen);
                }
            }
        }
    }
}
