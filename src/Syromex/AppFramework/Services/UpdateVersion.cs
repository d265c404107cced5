/*
 * Represents one product version from the update data: its name and code, the what's-new text and
 * HTML, and module text loaded into a ToolBoxManager of its own, so Modules lists that version's
 * modules. Load reads a JSON node and parses module_info. Save writes the same keys back, storing
 * the module text as it was received; the id is passed to the constructor and is not written.
 * Comparisons go through VersionInfo, and a null or non-IUpdateVersion argument makes this version
 * compare as greater.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Modules;

namespace Syromex.AppFramework.Services
{
    internal class UpdateVersion : IUpdateVersion
    {
        private UpdateProduction production;
        private VersionInfo version;
        private String id;
        private String whatsnew;
        private String whatsnewHtml;
        private String moduleInfo;
        private ToolBoxManager moduleManager;

        public UpdateVersion(UpdateProduction production, String id, JObject node)
        {
            this.production = production;
            // The manager must exist before Load, which fills its Modules.
            moduleManager = new ToolBoxManager(production.Owner.Production);
            this.id = id;
            Load(node);
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}", id, VersionName, VersionCode);
        }
        #region IUpdateVersion Member
        public String Id
        {
            get { return id; }
        }

        public String VersionName
        {
            get { return version.Name; }
        }

        public int VersionCode
        {
            get { return version.Code; }
        }

        public string WhatsNew
        {
            get { return whatsnew; }
        }

        public string WhatsNewHtml
        {
            get { return whatsnewHtml; }
        }

        public string ModuleInfo
        {
            get { return moduleInfo; }
        }

        public ToolModuleCollection Modules
        {
            get { return moduleManager.Modules; }
        }
        #endregion

        #region IComparable Member

        public int CompareTo(object other)
        {
            IUpdateVersion version = other as IUpdateVersion;
            if (version != null)
            {
                return CompareTo(version);
            }
            return 1;
        }

        #endregion

        #region IComparable<IUpdateVersion> Member

        public int CompareTo(IUpdateVersion other)
        {
            if (other != null)
            {
                return version.CompareTo(other.VersionName, other.VersionCode);
            }
            return 1;
        }

        #endregion

        public void Load(JObject node)
        {
            version.Name = node.Value<string>("version_name");
            version.Code = node.Value<int>("version_code");
            whatsnew = node.Value<string>("whats_new_content");
            whatsnewHtml = node.Value<string>("whats_new_html");
            moduleInfo = node.Value<String>("module_info");
            // The module text is parsed into Modules each time Load runs.
            moduleManager.Modules.LoadFromXmlText(moduleInfo);
        }

        public void Save(JObject node)
        {
            node["version_name"] = version.Name;
            node["version_code"] = version.Code;
            node["whats_new_content"] = whatsnew;
            node["whats_new_html"] = whatsnewHtml;
            node["module_info"] = moduleInfo;
        }
    }
}
