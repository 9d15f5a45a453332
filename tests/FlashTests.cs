/*
 * Tests the support list, the flashing task and the recovery-mode lookup of BrokenDeviceManager
 * against a TestPhone in download, normal or recovery mode. SupportedTestPhone loads the support
 * list and picks the entry whose model is the TestPhone's. The flashing tests pass that entry to
 * GetBrushDeviceTask, then check the detect count and the AndroidDeviceInfo.xml saved under
 * FlashRootPackage. The lookup tests add a device to the shared DeviceManager.Devices list and
 * remove it in a finally block, so later tests see the list as it was.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken;
using ZALRELIN.Device.Management;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    public class FlashTests
    {
        static BrushDeviceInfo SupportedTestPhone()
        {
            // SupportDevices is filled by this task, so the task must finish before the list is
            // read.
            TestPhone.Run(BrokenDeviceManager.GetSupportDevicesTask(null, null));
            // Single fails the test if the list has no entry, or more than one, for the test
            // model.
            return BrokenDeviceManager.SupportDevices.Single(d => d.Model == TestPhone.Model);
        }

        [Fact]
        public void SupportDevicesHoldOneInfoPerSixFieldLineAndSkipTheOthers()
        {
            using (new TestPhone("download"))
            {
                TestPhone.Run(BrokenDeviceManager.GetSupportDevicesTask(null, null));

                // Only the two six-field lines give entries, in list order; every other line of
                // the list is skipped.
                Assert.Equal(new[] { "SM-T100", "SM-T200" }, BrokenDeviceManager.SupportDevices.Select(d => d.Model).ToArray());
                BrushDeviceInfo info = BrokenDeviceManager.SupportDevices[1];
                // The fields follow the comma order shown by the line at 241: manufacturer,
                // product name, model, carrier, odin tag and device tag. The odin tag is read as
                // the integer 2.
                Assert.Equal(new object[] { "samsung", "Galaxy Other", "Vodafone", 2, "SM-T200_VOD" },
                    new object[] { info.Manufacturer, info.ProductName, info.Carrier, info.OdinTag, info.DeviceTag });
            }
        }

        [Fact]
        public void FlashingInstallsTheRescueEnvironmentAndSavesTheFlashedPhone()
        {
            using (new TestPhone("download"))
            {
                // The returned task is waited on directly, with no Start call. The cast gives
                // access to the detect count.
                IDetectBrushDeviceTask task = (IDetectBrushDeviceTask)BrokenDeviceManager.GetBrushDeviceTask(SupportedTestPhone(), null, null);

                Assert.True(task.WaitDone());
                // Exactly one phone in download mode is detected.
                Assert.Equal(1, task.DetectDeviceNumber);
                string saved = File.ReadAllText(Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "FlashRootPackage"), "AndroidDeviceInfo.xml"));
                Assert.Contains("<model>" + TestPhone.Model + "</model>", saved);
                Assert.Contains("<serial_number>" + TestPhone.Serial + "</serial_number>", saved);
                // displayName holds the support entry's product name, while model and
                // serial_number come from the phone.
                Assert.Contains("<displayName>Galaxy Test</displayName>", saved);
            }
        }

        [Fact]
        public void FlashingFailsForAnUnlistedTagAndWithNoPhoneInDownloadMode()
        {
            using (new TestPhone("download"))
            {
                // A line with six fields, like those of the support list, but with a tag that the
                // list does not hold.
                BrushDeviceInfo unlisted = new BrushDeviceInfo("samsung,Galaxy None,SM-T999,Unlocked,1,SM-T999_NONE");
                Assert.False(BrokenDeviceManager.GetBrushDeviceTask(unlisted, null, null).WaitDone());
            }
            using (new TestPhone("normal"))
            {
                IDetectBrushDeviceTask task = (IDetectBrushDeviceTask)BrokenDeviceManager.GetBrushDeviceTask(SupportedTestPhone(), null, null);
                // In normal mode no phone is found in download mode. The task fails with a detect
                // count of 0 and writes no AndroidDeviceInfo.xml.
                Assert.False(task.WaitDone());
                Assert.Equal(0, task.DetectDeviceNumber);
                Assert.False(File.Exists(Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "FlashRootPackage"), "AndroidDeviceInfo.xml")));
            }
        }

        [Fact]
        public void TheRecoveryModePhoneIsFoundAmongTheRegisteredDevicesBySerial()
        {
            using (TestPhone phone = new TestPhone("recovery"))
            {
                IMobileDevice registered = phone.Open();
                DeviceManager.Devices.Add(registered);
                try
                {
                    IAsyncTask task = BrokenDeviceManager.CheckRecoveryModeDeviceTask(null, null);
                    // Unlike GetBrushDeviceTask, this task is started explicitly. Its Result is
                    // the device whose serial matches the phone.
                    Assert.True(task.Start().WaitDone());
                    IMobileDevice found = (IMobileDevice)task.Result;
                    Assert.Equal(TestPhone.Serial, found.DeviceInfo.SerialNumber);
                    // The device that is found answers as its own IMobileDevice service, like one
                    // made by MakeBrokenDevice.
                    Assert.Same(found, found.Connection.GetService<IMobileDevice>());
                }
                finally
                {
                    DeviceManager.Devices.Remove(registered);
                }
            }
        }

        [Fact]
        public void FindingTheRecoveryModePhoneFailsWhenNoRegisteredDeviceHasItsSerial()
        {
            using (new TestPhone("recovery"))
            {
                // The only device registered here carries a different serial, so the lookup has
                // nothing to match.
                IMobileDevice other = BrokenDeviceManager.MakeBrokenDevice(new ZALRELIN.Device.Connection.USBDeviceConnection(
                    new USBDeviceBaseInfo("OTHER001")));
                DeviceManager.Devices.Add(other);
                try
                {
                    IAsyncTask task = BrokenDeviceManager.CheckRecoveryModeDeviceTask(null, null);
                    Assert.False(task.Start().WaitDone());
                    // A failed lookup leaves Result null rather than returning some other device.
                    Assert.Null(task.Result);
                }
                finally
                {
                    DeviceManager.Devices.Remove(other);
                }
            }
        }
    }
}
