using System;
using Xunit;
using System.IO;
using Mono.Data.Sqlite;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Broken;
using ZALRELIN.Device.Connection;

namespace ZALRELIN.Device.Android.Broken.Tests
{
    /// <summary>
    /// A phone folder of the test's own, named by BROKEN_PHONE_DIR, with app data and a scan folder
    /// of its own. The native stand-ins read the phone's mode afresh for each new folder.
    /// </summary>
    sealed class TestPhone : IDisposable
    {
        public const string Serial = "TEST0001";
        public const string Model = "SM-T100";
        public const string DeviceTag = "SM-T100_TEST";

        public readonly string Root;
        public readonly string ScanFolder;

        public TestPhone(string mode)
        {
            Root = Path.Combine(Path.GetTempPath(), "broken-test-" + Guid.NewGuid().ToString("N"));
            ScanFolder = Root + "-scan";
            Directory.CreateDirectory(Root);
            System.IO.File.WriteAllText(Path.Combine(Root, "phone.prop"), "serial=" + Serial + "\nmode=" + mode +
                "\nro.product.manufacturer=samsung\nro.product.model=" + Model + "\nro.build.version.release=9\n");
            Environment.SetEnvironmentVariable("BROKEN_PHONE_DIR", Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root + "-config");
            System.IO.File.WriteAllText(Path.Combine(BaseConfig.MyAppDataPath, "ScanSDCardPathInfo"), ScanFolder);
            System.IO.File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(TestPhone).Assembly.Location), "rescue_devices.csv"),
                "samsung,Galaxy Test,SM-T100,Unlocked,3," + DeviceTag + "\nsamsung,Galaxy Other,SM-T200,Vodafone,2,SM-T200_VOD\n" +
                "samsung,Broken line,SM-T300\n# a comment\n");
        }

        /// <summary>Writes a file at a device path such as /sdcard/DCIM/a.jpg.</summary>
        public string File(string devicePath, byte[] content)
        {
            string path = Path.Combine(Root, devicePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>Makes a SQLite database at a device path from SQL text.</summary>
        public void Database(string devicePath, string sql)
        {
            string path = File(devicePath, new byte[0]);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        /// <summary>The host's part: the phone's USB connection, made into a broken device.</summary>
        public IMobileDevice Open()
        {
            return BrokenDeviceManager.MakeBrokenDevice(new USBDeviceConnection(new USBDeviceBaseInfo(Serial)));
        }

        public static T Run<T>(T task) where T : IAsyncTask
        {
            Assert.True(task.Start().WaitDone());
            return task;
        }

        public void Dispose()
        {
            foreach (string folder in new[] { Root, ScanFolder, Root + "-config" })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }
    }
}
