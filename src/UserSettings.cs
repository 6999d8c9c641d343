/// <summary>
/// Exposes four display flags read from the Settings configuration section. Load runs in the
/// constructor and again after the options dialog saves. Before any load, sorting is on and the
/// other flags are off.
/// </summary>
internal sealed class UserSettings : Reflector.ISettings {
        private Reflector.Configuration.IConfigurationManager configurationManager;
        private bool customAttributes = false;
        private bool flattenNamespaces = false;
        private bool sort = true;
        private bool showInheritedMembers = false;

        public UserSettings(Reflector.Configuration.IConfigurationManager configurationManager) {
            this.configurationManager = configurationManager;
            this.Load();
        }

        public bool CustomAttributes {
            get {
                return this.customAttributes;
            }
        }

        public bool FlattenNamespaces {
            get {
                return this.flattenNamespaces;
            }
        }

        public bool ShowInheritedMembers {
            get {
                return this.showInheritedMembers;
            }
        }

        public bool Sort {
            get {
                return this.sort;
            }
        }

        /// <summary>
        /// A missing section leaves the current values unchanged. Otherwise each flag becomes true
        /// only when its property is exactly "true", compared case-sensitively, so a missing Sort
        /// property turns sorting off even though it defaults to on.
        /// </summary>
        public void Load() {
            Reflector.Configuration.IConfiguration configuration = this.configurationManager.Open("Settings");
            if (configuration != null) {
                this.customAttributes = (configuration.GetProperty("CustomAttributes") == "true");
                this.flattenNamespaces = (configuration.GetProperty("FlattenNamespaces") == "true");
                this.showInheritedMembers = (configuration.GetProperty("ShowInheritedMembers") == "true");
                this.sort = (configuration.GetProperty("Sort") == "true");
            }
        }
    }
