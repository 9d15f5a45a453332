using System.IO;
using System.Reflection;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android.Broken.Recovery
{
    /// <summary>
    /// Keeps the database engine's config file in place: a config shipped beside this module
    /// replaces an older copy in the app data folder.
    /// </summary>
    class UpdateConfigerDBTask : AsyncTask
    {
        public static string DBConfigFile
        {
            get { return Path.Combine(Path.Combine(BaseConfig.MyAppDataPath, "DBConfig"), "WSDBConfig.db"); }
        }

        public UpdateConfigerDBTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            string configFile = DBConfigFile;
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
            string shipped = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Path.GetFileName(configFile));
            if (File.Exists(shipped) && (!File.Exists(configFile) || File.GetLastWriteTimeUtc(shipped) > File.GetLastWriteTimeUtc(configFile)))
            {
                File.Copy(shipped, configFile, true);
            }
            return File.Exists(configFile);
        }
    }
}
