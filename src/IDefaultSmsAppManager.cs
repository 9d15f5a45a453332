namespace ZALRELIN.Device.Android.Broken
{
    /// <summary>
    /// The interface of default sms app.
    /// </summary>
    public interface IDefaultSMSAppManager
    {
        /// <summary>
        /// Get whether current device supports default Sms App.
        /// </summary>
        bool SupportDefaultSmsApp { get; }

        /// <summary>
        /// Get whether current device is default sms app.
        /// </summary>
        /// <returns>Returns whether current device is default sms app.</returns>
        bool IsDefaultSmsApp { get; set; }

        /// <summary>
        /// Get default sms app.
        /// </summary>
        /// <returns>Returns the default sms app.</returns>
        string DefaultSmsApp { get; set; }
    }
}
