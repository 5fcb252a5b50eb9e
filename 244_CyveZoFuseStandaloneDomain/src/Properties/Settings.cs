namespace CyveZo.Fuse.StandaloneDomain.Properties {
    
    /// <summary>
    /// The stand-alone database's settings: the database file under the
    /// StandaloneDatabasePath preference, the schema version the code expects (the last upgrade's, 1.2), the upgrade
    /// script's name and the Paradox provider the old data is migrated from.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SADataDB.sdf")]
        public string DatabaseFilename {
            get {
                return ((string)(this["DatabaseFilename"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.2.0.0")]
        public string RequiredVersion {
            get {
                return ((string)(this["RequiredVersion"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SADataDB.sql")]
        public string UpgradeFile {
            get {
                return ((string)(this["UpgradeFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=Paradox 5.x")]
        public string ParadoxConnectionString {
            get {
                return ((string)(this["ParadoxConnectionString"]));
            }
        }
    }
}
