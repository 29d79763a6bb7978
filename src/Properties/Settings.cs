using System.Configuration;

namespace NorraTia.Properties
{
    /// <summary>
    /// The user's choices that last from one run to the next.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The serial port of the firmware board.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSelectedCom
        {
            get { return (string)this["LastSelectedCom"]; }
            set { this["LastSelectedCom"] = value; }
        }

        /// <summary>
        /// The ports' default bauds, as ConnectControl's DevStringSet writes them.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefStringBaud
        {
            get { return (string)this["DefStringBaud"]; }
            set { this["DefStringBaud"] = value; }
        }

        /// <summary>
        /// The name of the board last chosen for a new configuration.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSelectedBoard
        {
            get { return (string)this["LastSelectedBoard"]; }
            set { this["LastSelectedBoard"] = value; }
        }
    }
}
