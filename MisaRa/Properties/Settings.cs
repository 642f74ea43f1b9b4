/*
 * Holds the OneDrive service addresses as read-only application settings behind one shared Default
 * instance. OneDriveAuthorization derives the sign-in address from the two token endpoints, and
 * both it and GraphClientManager build request addresses by appending paths to the Graph base.
 */
namespace MisaRa.Properties {
    
    /// <summary>
    /// The OneDrive service addresses: the sign-in token endpoints, discovery and Graph.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase 
    {        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped settings have no setter. The value comes from configuration, or from
        /// this default when configuration does not set it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://login.microsoftonline.com/common/oauth2/v2.0/token")]
        public string OneDrivePersonalTokenUrl {
            get { return ((string)(this["OneDrivePersonalTokenUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://login.microsoftonline.com/common/oauth2/token")]
        public string OneDriveBusinessTokenUrl {
            get { return ((string)(this["OneDriveBusinessTokenUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.office.com/discovery/v2.0/me/services")]
        public string OneDriveDiscoveryUrl {
            get { return ((string)(this["OneDriveDiscoveryUrl"])); }
        }

        /// <summary>
        /// Callers append paths such as "v1.0/me" with no separator, so this value must end with a
        /// slash.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://graph.microsoft.com/")]
        public string OneDriveGraphUrl {
            get { return ((string)(this["OneDriveGraphUrl"])); }
        }
    }
}
