/*
 * Keeps per-user serial port and Modbus connection values behind one shared instance; each
 * property reads and writes the base class's value store under its own name, and the attribute
 * default serves until a saved value exists.
 */
using System.Configuration;

namespace Manager.Properties
{
    /// <summary>
    /// The user's stored serial port and Modbus settings; Save keeps them for the next start.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, and every caller shares it.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string comPort
        {
            // The indexer key must match the property name or the lookup fails; the cast expects
            // the stored value to have the property's type.
            get { return (string)this["comPort"]; }
            set { this["comPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("19200")]
        public int baudRate
        {
            // Default strings are converted to the property type, so 19200 arrives as an int.
            get { return (int)this["baudRate"]; }
            set { this["baudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public int databits
        {
            get { return (int)this["databits"]; }
            set { this["databits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Even")]
        public string parity
        {
            get { return (string)this["parity"]; }
            set { this["parity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int stopBits
        {
            get { return (int)this["stopBits"]; }
            set { this["stopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int modbusAddress
        {
            get { return (int)this["modbusAddress"]; }
            set { this["modbusAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public int txAttempts
        {
            get { return (int)this["txAttempts"]; }
            set { this["txAttempts"] = value; }
        }
    }
}
