using System.Configuration;

namespace WashAndGo.Properties
{
    /// <summary>
    /// The application settings of App.config (section applicationSettings).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Affiliate id for the registration dialog; empty keeps the built-in one.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string OverrideAffiliate
        {
            get { return (string)this["OverrideAffiliate"]; }
        }
    }
}
