/*
 * Holds six signed-in account addresses as per-user string settings, each empty by default, behind
 * one shared Default instance. CloudManagementUtility reads and writes them through the string
 * indexer by property name, so these property names and its PropName members must stay identical.
 */
namespace LanvaNia.Properties {
    
    /// <summary>
    /// The signed-in account of each cloud service, kept for the user across runs.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase 
    {        
        /// <summary>
        /// Synchronized wraps the single instance so that all callers use one locked object, which
        /// is created when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// A user-scoped setting can be changed and saved at run time, separately for each user.
        /// Until something is saved, the empty default is returned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BoxEmailAddress {
            // Each indexer key repeats its property name, and a mismatch would make the lookup
            // fail at run time.
            get { return ((string)(this["BoxEmailAddress"])); }
            set { this["BoxEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DropboxEmailAddress {
            get { return ((string)(this["DropboxEmailAddress"])); }
            set { this["DropboxEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EvernoteEmailAddress {
            get { return ((string)(this["EvernoteEmailAddress"])); }
            set { this["EvernoteEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GoogleEmailAddress {
            get { return ((string)(this["GoogleEmailAddress"])); }
            set { this["GoogleEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PersonalEmailAddress {
            get { return ((string)(this["PersonalEmailAddress"])); }
            set { this["PersonalEmailAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BusinessEmailAddress {
            get { return ((string)(this["BusinessEmailAddress"])); }
            set { this["BusinessEmailAddress"] = value; }
        }
    }
}
