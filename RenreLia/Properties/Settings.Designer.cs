namespace RenreLia.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase 
    {        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://account.box.com/api/oauth2/authorize")]
        public string BoxAuthorizeUrl {
            get { return ((string)(this["BoxAuthorizeUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.box.com/oauth2/token")]
        public string BoxTokenUrl {
            get { return ((string)(this["BoxTokenUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.box.com/oauth2/revoke")]
        public string BoxRevokeUrl {
            get { return ((string)(this["BoxRevokeUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.box.com/2.0")]
        public string BoxApiUrl {
            get { return ((string)(this["BoxApiUrl"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://upload.box.com/api/2.0")]
        public string BoxUploadUrl {
            get { return ((string)(this["BoxUploadUrl"])); }
        }
    }
}
