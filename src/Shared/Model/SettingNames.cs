/*
 * Defines the titles of a settings menu as German string constants and builds its fixed list of
 * entries. Each entry pairs a Name with a GroupName and an image name. GetSettings creates nine
 * entries in three groups on every call, so callers get a fresh list they may change freely.
 */
using System.Collections.Generic;

namespace BraraNo.Shared.Model
{
    public class SettingNames
    {
        /// <summary>
        /// Group titles; GetSettings fills GroupName from these, so changing a constant renames the
        /// group wherever it is referenced.
        /// </summary>
        public const string GROUP_GENERAL_SETTINGS = "Allgemeine Einstellungen";
        public const string GROUP_CCU_CONNECTION_SETTINGS = "Verbindung zur CCU";
        public const string GROUP_SYSTEM_SETTING= "Systemeinstellungen";
        public const string GROUP_APP_SETTING= "App Einstellungen";

        /// <summary>
        /// Entry titles assigned to Name. As const fields, their values are compiled into any code
        /// that references them, so changing one requires rebuilding that code.
        /// </summary>
        public const string LOCAL_CCU_CONNECTION = "Lokale CCU Verbindung";
        public const string HOMEMATIC_CCU_CONNECTION = "Externe CCU Verbindung";
        public const string THEME = "Thema";
        public const string ICONSET = "Icon Sets";
        public const string DEVICE_DEFINITION = "Gerätedefinitionen";
        public const string SECURITY = "Sicherheit";
        public const string OTHER = "Sonstiges";
        public const string BACKUP_AND_RESTORE = "Sichern & zurücksetzen";
        public const string ABOUT_APP = "Über die App";
        
        public string Name { get; set; }
        public string GroupName { get; set; }
        public string ImageName { get; set; }

        public static List<SettingNames> GetSettings()
        {
            List<SettingNames> settings = new List<SettingNames>();
            
            // A new instance is created before each Add because the list stores references.
            // Filling and adding one shared object would leave nine references to a single entry
            // holding the last values.
            SettingNames _setting = new SettingNames();
            _setting.GroupName = GROUP_GENERAL_SETTINGS;
            _setting.Name = THEME;
            _setting.ImageName = "ic_color_lens_blue";
            settings.Add(_setting);
            
            _setting = new SettingNames();
            _setting.GroupName = GROUP_GENERAL_SETTINGS;
            _setting.Name = ICONSET; 
            _setting.ImageName = "ic_iconset_blue";
            settings.Add(_setting);

            _setting = new SettingNames();
            _setting.GroupName = GROUP_GENERAL_SETTINGS; 
            _setting.Name = DEVICE_DEFINITION;
            _setting.ImageName = "ic_cloud_download_blue";
            settings.Add(_setting);

            _setting = new SettingNames();
            _setting.GroupName = GROUP_GENERAL_SETTINGS; 
            _setting.Name = SECURITY;
            _setting.ImageName = "ic_security";
            settings.Add(_setting);

            _setting = new SettingNames();
            _setting.GroupName = GROUP_GENERAL_SETTINGS;
            _setting.Name = OTHER;
            _setting.ImageName = "ic_dots";
            settings.Add(_setting);

            // Within the connection group the external CCU entry is added before the local one,
            // and list order is the only ordering GetSettings provides.
            _setting = new SettingNames();
            _setting.GroupName = GROUP_CCU_CONNECTION_SETTINGS;
            _setting.Name = HOMEMATIC_CCU_CONNECTION;
            _setting.ImageName = "ic_vpn_key_blue";
            settings.Add(_setting);

            _setting = new SettingNames();
            _setting.GroupName = GROUP_CCU_CONNECTION_SETTINGS;
            _setting.Name = LOCAL_CCU_CONNECTION;
            _setting.ImageName = "ic_network_wifi_blue";
            settings.Add(_setting);
            
            _setting = new SettingNames();
            _setting.GroupName = GROUP_APP_SETTING;
            _setting.Name = BACKUP_AND_RESTORE;
            _setting.ImageName = "ic_settings_backup_restore_blue";
            settings.Add(_setting);
            
            _setting = new SettingNames();
            _setting.GroupName = GROUP_APP_SETTING;
            _setting.Name = ABOUT_APP;
            _setting.ImageName = "ic_info_blue";
            settings.Add(_setting);

            return settings;
        }

    }
}
