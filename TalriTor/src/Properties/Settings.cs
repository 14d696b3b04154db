/*
 * Holds the add-in's user settings as one shared ApplicationSettingsBase instance, reached through
 * Default. Each property reads and writes the base class's indexer under its own name. On first
 * read, the settings provider converts the string in DefaultSettingValue to the property's type.
 * Changes stay in memory until the base class's Save writes them to user.config.
 */
using System.Configuration;

namespace TalriTor.Properties
{
    /// <summary>
    /// The user's settings of the add-in (user scope, kept in the user.config of the process):
    /// proxy credentials, object insert after import, default fill colours of imported
    /// materials, door orientation texts, window sill tag and the door/window height parameters.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class is first used. Synchronized makes the base class lock
        /// around reads and writes, so this one instance can be shared across threads.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyAddress
        {
            // The key must match the property name exactly, because the indexer looks the setting
            // up by it; a mismatch throws SettingsPropertyNotFoundException.
            get { return (string)this["ProxyAddress"]; }
            set { this["ProxyAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUsername
        {
            get { return (string)this["ProxyUsername"]; }
            set { this["ProxyUsername"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }

        /// <summary>
        /// The string default is converted to bool, so it must read as True or False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ObjectInsert
        {
            get { return (bool)this["ObjectInsert"]; }
            set { this["ObjectInsert"] = value; }
        }

        /// <summary>
        /// The default is a known colour name, converted to System.Drawing.Color when first read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Black")]
        public System.Drawing.Color FillCutColor
        {
            get { return (System.Drawing.Color)this["FillCutColor"]; }
            set { this["FillCutColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Gray")]
        public System.Drawing.Color FillSurfaceColor
        {
            get { return (System.Drawing.Color)this["FillSurfaceColor"]; }
            set { this["FillSurfaceColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("L")]
        public string LeftOrientation
        {
            get { return (string)this["LeftOrientation"]; }
            set { this["LeftOrientation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("P")]
        public string RightOrientation
        {
            get { return (string)this["RightOrientation"]; }
            set { this["RightOrientation"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WindowSill
        {
            get { return (bool)this["WindowSill"]; }
            set { this["WindowSill"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DoorHeightParam
        {
            get { return (string)this["DoorHeightParam"]; }
            set { this["DoorHeightParam"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string WinHeightParam
        {
            get { return (string)this["WinHeightParam"]; }
            set { this["WinHeightParam"] = value; }
        }
    }
}
