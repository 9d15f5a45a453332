/*
 * Classifies a broken device's fault as CanntTouch or BlackScreen; values are 0 and 1.
 */
using System.Reflection;

namespace ZALRELIN.Device.Android.Broken
{
    [Obfuscation(Exclude = true)]
    public enum BrokenType
    {
        CanntTouch,

        BlackScreen        
    }
}
