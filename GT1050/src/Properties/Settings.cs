using System.Configuration;

namespace GT1050.Properties
{
    /// <summary>
    /// User settings; Save() keeps them in the user's config file for the next start.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// "zh-cn" or "en-us" once chosen from the Language menu; empty until then.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Language
        {
            get
            {
                return (string)this["Language"];
            }
            set
            {
                this["Language"] = value;
            }
        }
    }
}
