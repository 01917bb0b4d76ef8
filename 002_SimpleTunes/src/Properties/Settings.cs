/*
 * Declares the user-scoped settings as typed properties over ApplicationSettingsBase's
 * string-keyed store, each with its default given as text by DefaultSettingValue. One synchronized
 * instance is shared through Default. Each property's key string must match its name, since the
 * base class finds settings by that string.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace SimpleTunes.Properties
{
    // The user's settings, read by MainWindow.LoadSettings and saved when the window closes.
    // The defaults match the window as MainWindow.xaml draws it; Top and Left are left to Windows.
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its members can be used from more than one thread,
        /// and every caller shares this one object.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Defaults to true, so a new settings store, including the fresh one a new application
        /// version starts with, reads true until code sets it false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("250")]
        public double ColumnFolders
        {
            get { return (double)this["ColumnFolders"]; }
            set { this["ColumnFolders"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("350")]
        public double ColumnFiles
        {
            get { return (double)this["ColumnFiles"]; }
            set { this["ColumnFiles"] = value; }
        }

        /// <summary>
        /// The colours are stored as names, so reading them as colours needs a conversion from the
        /// name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("White")]
        public string GradientColor1
        {
            get { return (string)this["GradientColor1"]; }
            set { this["GradientColor1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("LightSteelBlue")]
        public string GradientColor2
        {
            get { return (string)this["GradientColor2"]; }
            set { this["GradientColor2"] = value; }
        }

        /// <summary>
        /// The default is an empty string, so code that reads it has to cope with no folder being
        /// set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TargetFolder
        {
            get { return (string)this["TargetFolder"]; }
            set { this["TargetFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentFolder
        {
            get { return (string)this["RecentFolder"]; }
            set { this["RecentFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Common Music Files")]
        public string SearchMask
        {
            get { return (string)this["SearchMask"]; }
            set { this["SearchMask"] = value; }
        }

        /// <summary>
        /// Stored as int; the default text "50" is parsed when no user value has been saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public int MaxFiles
        {
            get { return (int)this["MaxFiles"]; }
            set { this["MaxFiles"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SearchOptionAlbums
        {
            get { return (bool)this["SearchOptionAlbums"]; }
            set { this["SearchOptionAlbums"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SearchOptionFolders
        {
            get { return (bool)this["SearchOptionFolders"]; }
            set { this["SearchOptionFolders"] = value; }
        }

        /// <summary>
        /// The text "NaN" parses to double.NaN, which WPF's Window.Top and Window.Left treat as no
        /// position set. A saved number replaces it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double Top
        {
            get { return (double)this["Top"]; }
            set { this["Top"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("NaN")]
        public double Left
        {
            get { return (double)this["Left"]; }
            set { this["Left"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("600")]
        public double Height
        {
            get { return (double)this["Height"]; }
            set { this["Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1000")]
        public double Width
        {
            get { return (double)this["Width"]; }
            set { this["Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Maximized
        {
            get { return (bool)this["Maximized"]; }
            set { this["Maximized"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FileText
        {
            get { return (string)this["FileText"]; }
            set { this["FileText"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastPlaylist
        {
            get { return (string)this["LastPlaylist"]; }
            set { this["LastPlaylist"] = value; }
        }

        /// <summary>
        /// Declared long, so values past int.MaxValue fit; the default is 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public long QueueSize
        {
            get { return (long)this["QueueSize"]; }
            set { this["QueueSize"] = value; }
        }

        /// <summary>
        /// This setting has no DefaultSettingValue, so a fresh store gives null rather than an
        /// empty collection, and readers must check for null.
        /// </summary>
        [UserScopedSetting]
        public StringCollection FileList
        {
            get { return (StringCollection)this["FileList"]; }
            set { this["FileList"] = value; }
        }

        /// <summary>
        /// Like FileList, this is null until something has been stored.
        /// </summary>
        [UserScopedSetting]
        public StringCollection Queue
        {
            get { return (StringCollection)this["Queue"]; }
            set { this["Queue"] = value; }
        }
    }
}
