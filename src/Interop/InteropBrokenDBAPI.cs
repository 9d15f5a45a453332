namespace ZALRELIN.Device.Android.Broken.Interop
{
    public enum DBCallbackType
    {
        Callback_Begin = 0,
        Callback_Finish = 1,
        Callback_Progress = 2
    }

    /// <summary>
    /// The values 0 to 4 are passed to native code, so order matters.
    /// </summary>
    public enum DBScanType
    {
        Contact = 0,
        SMS,
        WhatsApp,
        CallLog,
        Calendar
    }
}
