using System.Security;
using System.Security.Permissions;

namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// Task for detecting brush device.
    /// </summary>
    public interface IDetectBrushDeviceTask: IAsyncTask
    {
        /// <summary>
        /// Device number use for detecting.
        /// </summary>
        int DetectDeviceNumber { get; }
    }
}
