/*
 * Keeps the watch folder, the subfolder switch, the resize width and the quality per user in the
 * .NET application settings store. Each property reads and writes a named entry through the base
 * class's indexer and casts it to the property's type.
 */
using System;
using System.Configuration;

namespace PhotoCopyShrink.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single shared instance so that access from several threads is
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public String WatchPath
        {
            get
            {
                return (String)this["WatchPath"];
            }
            set
            {
                this["WatchPath"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IncludeSubdirectories
        {
            get
            {
                return (bool)this["IncludeSubdirectories"];
            }
            set
            {
                this["IncludeSubdirectories"] = value;
            }
        }

        /// <summary>
        /// Defaults are strings that the settings system converts to the property type, so a fresh
        /// user starts with width 1024, quality 85, no subfolders and an empty path.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1024")]
        public int ResizeWidth
        {
            get
            {
                return (int)this["ResizeWidth"];
            }
            set
            {
                this["ResizeWidth"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("85")]
        public int Quality
        {
            get
            {
                return (int)this["Quality"];
            }
            set
            {
                this["Quality"] = value;
            }
        }
    }
}
