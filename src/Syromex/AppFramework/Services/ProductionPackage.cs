/*
 * Holds one package of a production: per-language names, descriptions and group names, launch data
 * (search path, exe name, arguments), display colours and background, type, group, state, order
 * and a dependency list. It is filled either from a store node tree by Load(IProductionStoreNode)
 * or from a server JSON object by Load(JObject), and written back in full by Save or as a reduced
 * set of values under HKLM by SaveToRegistry. InitExecutablePath derives the executable path from
 * the install path, the first search-path segment and the exe name; it runs after ReSet, after
 * OnInstall, and after a JSON load when an install path is already known. IsInstalledVersion
 * checks for exeName on disk under the first available base directory. The localized getters fall
 * back from the current language to "en-US".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using System.Drawing;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 场景套装中的包
    /// </summary>
    /// <remarks>
    /// <para>目前有三种：Product Module, WAF Component, Product Component</para>
    /// <para>此外，也得考虑Link文件也是属于场景的Package之一（Other）</para>
    /// </remarks>
    internal class ProductionPackage : ExecutableInfo, IProductionPackage2
    {
        /// <summary>
        /// Owning production; used to build the registry key path, to look up dependency packages,
        /// and as the source of fallback install and running paths.
        /// </summary>
        private Production owner;
        /// <summary>
        /// Semicolon-separated list of relative directories. InitExecutablePath uses only its first
        /// non-empty segment, while IsInstalledVersion passes the whole string to BuildRealPath.
        /// </summary>
        private string searchPath;
        private string exeName;
        private string exeArgs;
        private string foreColor;
        private string backColor;
        private PackageType type;
        private string backgroundUrl;
        private Size backgroundSize;
        private int groupId;
        /// <summary>
        /// Loaded from the store as an int or from the JSON "status" value; a non-zero JSON
        /// "is_new" replaces it with PackageState.New.
        /// </summary>
        private PackageState state;
        private int orderIndex;
        /// <summary>
        /// Both Load overloads replace this list only when their input has a dependencies node or
        /// array; otherwise the previous entries are kept.
        /// </summary>
        private PackageDependencyCollection dependencies = new PackageDependencyCollection();
        /// <summary>
        /// Keyed by language id such as "en-US"; the Name getter and Save read it, and both Load
        /// overloads merge entries into it without removing old ones.
        /// </summary>
        private NameStringDictionary dicNames = new NameStringDictionary();
        private NameStringDictionary dicDescn = new NameStringDictionary();
        private NameStringDictionary dicGroupNames = new NameStringDictionary();

        #region build

        /// <summary>
        /// Passes an empty string as the third base argument; the id may be empty here, in which
        /// case Load(IProductionStoreNode) adopts the stored Id.
        /// </summary>
        public ProductionPackage(Production owner, IProductionStoreable storable, string id)
            : base(storable, id, string.Empty)
        {
            this.owner   = owner;
        }

        /// <summary>
        /// 从产品站和更新所指向的注册表生成。
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="storable"></param>
        /// <param name="node"></param>
        public ProductionPackage(Production owner, IProductionStoreable storable, IProductionStoreNode node)
            : this(owner, storable, string.Empty)
        {
            // The delegated constructor leaves id empty, so this Load always takes the node's Id
            // when the node has one.
            Load(node);
        }
        
       
        /// <summary>
        /// 从服务器更新信息生成实本包。
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="storable"></param>
        /// <param name="update"></param>
        /// <param name="installPath"></param>
        public ProductionPackage(Production owner, IProductionStoreable storable, IUpdatePackage update, string installPath)
            : this(owner, storable, update.Id)
        {
        }

        #endregion build

        /// <summary>
        /// The task is started before it is returned, so the caller receives a task that is already
        /// running.
        /// </summary>
        public IDownloadAsyncTask Download(bool install, object userState)
        {
            var task = new DownloadPackageTask(this, install, userState);
            task.Start();
            return task;
        }

        #region ILoadable

        /// <summary>
        /// Values are applied in two ways. id, installPath, sku, language and version change only
        /// when the node supplies a non-empty or higher value. pictureUrl, searchPath, exeName,
        /// exeArgs, foreColor, type, groupId, state and orderIndex are always overwritten and fall
        /// back to empty or 0 when missing. The three dictionaries are merged.
        /// </summary>
        public override void Load(IProductionStoreNode node)
        {
            // An id that is already set (for example from update.Id) wins over the stored one.
            string strValue = Convert.ToString(node.GetValue("Id", string.Empty));
            if (!string.IsNullOrEmpty(strValue) && string.IsNullOrEmpty(id))
            {
                id = strValue;
            }
            

            IProductionStoreNode product_name_node = node.OpenChild("Name");
            if (product_name_node != null)
            {
                // Each child's node name is the language key and its value is the text; empty
                // texts are skipped so they cannot blank an existing entry.
                foreach (IProductionStoreNode ml_node in product_name_node.Childrens)
                {
                    string text = (string)ml_node.Value;
                    if (!string.IsNullOrEmpty(text))
                    {
                        dicNames[ml_node.Name] = text;
                    }
                }
            }
            string text2;
            {

                IProductionStoreNode description_node = node.OpenChild("Description");
                if (description_node != null)
                {
                    foreach (IProductionStoreNode ml_node in description_node.Childrens)
                    {
                        text2 = (string)ml_node.Value;
                        if (!string.IsNullOrEmpty(text2))
                        {
                            dicDescn[ml_node.Name] = text2;
                        }
                    }
                }
                
                VersionInfo versionInfo = new VersionInfo();
                versionInfo.Name = node.GetValue("Version", string.Empty);
                versionInfo.Code = node.GetValue("VersionCode", 0);

                // The stored version is copied only when VersionInfo.CompareTo rates it above the
                // current one, so loading an older or equal record leaves the version unchanged.
                if (versionInfo.CompareTo(version) > 0)
                {                    
                    version.Name = versionInfo.Name;
                    version.Code = versionInfo.Code;
                }

                strValue = Convert.ToString(node.GetValue("InstallPath", string.Empty));
                if (!string.IsNullOrEmpty(strValue))
                {
                    installPath = strValue;
                }
                strValue = Convert.ToString(node.GetValue("Sku", string.Empty));
                if (!string.IsNullOrEmpty(strValue))
                {
                    sku = strValue;
                }
                
                // The legacy key InstallInfo is parsed first and the newer key InstallDate second,
                // so a parsable InstallDate overrides it. When TryParseExact also fails,
                // installDate holds DateTime.MinValue, which is what TryParseExact writes on
                // failure.
                string text4 = Convert.ToString(node.GetValue("InstallInfo", string.Empty));
                // 1.x安装时间格式 = "yyyy-MM-dd HH:mm:ss"
                if (!string.IsNullOrEmpty(text4) && !DateTimeUtils.TryDateTimeFromString(text4, DateTimeStyles.AssumeLocal, out installDate))
                {
                    // 不是WasString，可能是: dd/MM/yyyy HH:mm:ss tt
                    try
                    {
                        // Second attempt with a fixed day-first pattern using the invariant
                        // culture, for strings the general parser rejected.
                        DateTime.TryParseExact(text4, "dd/MM/yyyy HH:mm:ss tt", (IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
                    }
                    catch(Exception ex)
                    {
                        Loger.Write(ex);
                    }
                }
                //2.6.5安装时间变更 包名为——InstallDate
                text4 = Convert.ToString(node.GetValue("InstallDate", string.Empty), CultureInfo.InvariantCulture);
                //2.6.5安装时间格式 = "s"
                if (!string.IsNullOrEmpty(text4) && !DateTimeUtils.TryDateTimeFromString(text4, DateTimeStyles.AssumeLocal, out installDate))
                {
                    try
                    {
                        // "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss, the same format Save
                        // and SaveToReg write, so stored dates round-trip.
                        DateTime.TryParseExact(text4, "s", (IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
                    }
                    catch (Exception ex)
                    {
                        Loger.Write(ex);
                    }
                }                

                //install_language_id
                strValue = Convert.ToString(node.GetValue("Language", string.Empty));
                if (!string.IsNullOrEmpty(strValue))
                {
                    language = strValue;
                }

                pictureUrl = Convert.ToString(node.GetValue("PictureUrl", string.Empty));
                searchPath = node.GetValue("SearchPath", string.Empty);
                exeName    = node.GetValue("ExeName", string.Empty);
                exeArgs    = node.GetValue("ExeArgs", string.Empty);
                // A stored install name becomes the executable path. When no ExeName was given,
                // its file name is used; for example "C:\App\tool.exe" gives "tool.exe".
                strValue = Convert.ToString(node.GetValue("InstallName", string.Empty), CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(strValue))
                {
                    executablePath = strValue;
                    if (string.IsNullOrEmpty(exeName))
                    {
                        exeName = Path.GetFileName(strValue);
                    }
                }
                // Background values change only when the child exists; otherwise the earlier url,
                // colour and size remain.
                IProductionStoreNode background_node = node.OpenChild("Background");
                if (background_node != null)
                {
                    backgroundUrl  = background_node.GetValue("Url", string.Empty);
                    backColor      = background_node.GetValue("Color", string.Empty);
                    backgroundSize = new Size(background_node.GetValue("Width", 0), background_node.GetValue("Height", 0));
                }
                foreColor = node.GetValue("FontColor", string.Empty);
                // The inverse of the PackageTypeHelper.ToWasString call in Save.
                type      = PackageTypeHelper.FromWasString(node.GetValue("Type", string.Empty));
                IProductionStoreNode groupname_node = node.OpenChild("GroupName");
                if (groupname_node != null)
                {
                    foreach (XmlProductStore ml_node in groupname_node.Childrens)
                    {
                        // Unlike names and descriptions, group names are copied even when the
                        // value is empty.
                        dicGroupNames[ml_node.Name] = (string)ml_node.Value;
                    }
                }
                groupId     = node.GetValue("GroupId", 0);
                // A missing State reads as 0 and is cast straight to PackageState.
                state = (PackageState)node.GetValue("State", 0);
                orderIndex  = node.GetValue("OrderIndex", 0);

                //获取依赖包
                IProductionStoreNode depend_node = node.OpenChild("Dependencies");
                if (depend_node != null)
                {
                    // The list is cleared only when a Dependencies child exists, so a record
                    // without one keeps the current dependencies.
                    dependencies.Clear();
                    foreach (IProductionStoreNode cd in depend_node.Childrens)
                    {
                        // Only children named "Dependency" (case-insensitive) are read, matching
                        // the child name Save creates; any other child is ignored.
                        if (string.Equals(cd.Name, "Dependency", StringComparison.CurrentCultureIgnoreCase))
                        {
                            dependencies.Add(new PackageDependency(
                                cd.GetValue("Id", string.Empty),
                                cd.GetValue("VersionName", string.Empty), 
                                cd.GetValue("VersionCode", 0)));
                        }
                    }
                }

            }
        }
        #endregion

        #region IStorable

        /// <summary>
        /// Writes every field Load(IProductionStoreNode) reads, in the same key names, so Save
        /// followed by Load restores the package. The date goes only under InstallDate, not the
        /// legacy InstallInfo.
        /// </summary>
        public override void Save(IProductionStoreNode node)
        {            
            node.SetValue("Id", id);

            // 1. names
            IProductionStoreNode name_node = node.CreateChild("Name");
            // With no localized names but a non-blank base name, the name is added to dicNames
            // under "en-US". This changes the object itself, so from then on the Name getter finds
            // it there.
            if (dicNames.Count == 0 && !StringUtils.IsNullOrWhiteSpace(name))
            {
                dicNames.Add("en-US", name);
            }
            foreach (KeyValuePair<string, string> kvp in dicNames)
            {
                name_node.SetValue(kvp.Key, kvp.Value);
            }

            // 2. description
            IProductionStoreNode description_node = node.CreateChild("Description");
            foreach (KeyValuePair<string, string> kvp in dicDescn)
            {
                description_node.SetValue(kvp.Key, kvp.Value);
            }

            // 3. ctor
            node.SetValue("Version", version.Name);
            node.SetValue("VersionCode", version.Code);
            node.SetValue("InstallPath", installPath);
            // Sortable "s" format with the invariant culture, so the saved value does not depend
            // on the machine's culture.
            node.SetValue("InstallDate", installDate.ToString("s", CultureInfo.InvariantCulture));
            node.SetValue("InstallName", executablePath);
            node.SetValue("Language", language);
            node.SetValue("PictureUrl", pictureUrl);
            node.SetValue("SearchPath", searchPath);
            node.SetValue("ExeName", exeName);
            node.SetValue("ExeArgs", exeArgs);
            IProductionStoreNode background_node = node.CreateChild("Background");
            background_node.SetValue("Url", backgroundUrl);
            background_node.SetValue("Width", backgroundSize.Width);
            background_node.SetValue("Height", backgroundSize.Height);
            background_node.SetValue("Color", backColor);
            node.SetValue("FontColor", foreColor);
            node.SetValue("Type", PackageTypeHelper.ToWasString(type));
            IProductionStoreNode groupname_node = node.CreateChild("GroupName");
            foreach(KeyValuePair<string,string> kvp in dicGroupNames)
            {
                groupname_node.SetValue(kvp.Key,kvp.Value);
            }

            node.SetValue("GroupId", groupId);
            // Stored as its int value, matching the cast in Load.
            node.SetValue("State", (int)state);
            node.SetValue("OrderIndex", orderIndex);
            // dependency
            IProductionStoreNode depend_node = node.CreateChild("Dependencies");
            foreach (PackageDependency a in dependencies)
            {
                // One "Dependency" child per entry, the name that Load looks for.
                IProductionStoreNode cd = depend_node.CreateChild("Dependency");
                cd.SetValue("Id", a.Id);
                cd.SetValue("VersionName", a.VersionName);
                cd.SetValue("VersionCode", a.VersionCode);
            }

        }
        #endregion IStorable

        #region ILoadable<JObject>
        /// <summary>
        /// Reads the server's snake_case keys. module_name, description, background and group_name
        /// are dereferenced without checks, so the input is expected to contain them. id is always
        /// replaced here. Version, install path and install date are not read from this JSON.
        /// </summary>
        public void Load(JObject node)
        {
            id = node.Value<string>("module_id");
            JObject nameJo = node.Value<JObject>("module_name");
            string strValue;
            // Empty values are skipped so they cannot replace an existing localized name.
            foreach (JProperty p in nameJo.Properties())
            {
                strValue = nameJo.Value<string>(p.Name);
                if (!string.IsNullOrEmpty(strValue))
                {
                    dicNames[p.Name] = strValue;
                }
            }

            string text2;
            JObject describeJo = node.Value<JObject>("description");
            foreach (JProperty p in describeJo.Properties())
            {
                text2 = describeJo.Value<string>(p.Name);
                if (!string.IsNullOrEmpty(text2))
                {
                    dicDescn[p.Name] = text2;
                }
            }

            pictureUrl = node.Value<string>("icon");

            searchPath = node.Value<string>("search_path");
            exeName = node.Value<string>("exe_name");
            exeArgs = node.Value<string>("exe_args");

            JToken background = node["background"];

            backgroundUrl = background.Value<string>("url");
            backgroundSize = new Size(background.Value<int>("width"), background.Value<int>("height"));
            foreColor = node.Value<string>("font_color");
            backColor = background.Value<string>("color");
            type = PackageTypeHelper.FromWasString(node.Value<string>("type"));
            JObject groupNamesObj = node.Value<JObject>("group_name");
            foreach (JProperty p in groupNamesObj.Properties())
            {
                dicGroupNames[p.Name] = groupNamesObj.Value<string>(p.Name);
            }
            groupId = node.Value<int>("group_id");
            state = (PackageState)node.Value<int>("status");
            // For example status 2 with is_new 1 gives PackageState.New; is_new 0 keeps the status
            // as sent.
            if (node.Value<int>("is_new") != 0)
            {
                state = PackageState.New;
            }
            orderIndex = node.Value<int>("order_index");
            // searchPath and exeName may just have changed, so the executable path is rebuilt, but
            // only when an install path from an earlier store load, ReSet or install is available.
            if (!string.IsNullOrEmpty(installPath))
            {
                InitExecutablePath();
            }

            // The dependencies array is optional; when it is absent the existing list is kept.
            JArray dependenciesJa = node.Value<JArray>("dependencies");
            if (dependenciesJa != null)
            {
                dependencies.Clear();
                foreach(JToken dependJo in dependenciesJa)
                {
                    dependencies.Add(
                        new PackageDependency(
                            dependJo.Value<string>("module_id"),
                            dependJo.Value<string>("version_name"),
                            dependJo.Value<int>("version_code")));
                }
            }
        }
        #endregion

        /// <summary>
        /// The version code and install date are always replaced. The version name and install path
        /// change only when non-blank, and a new install path rebuilds the executable path.
        /// </summary>
        public void ReSet(int versionCode, string versionName, string installPath,DateTime installDate)
        {
            version.Code = versionCode;
            if (!StringUtils.IsNullOrWhiteSpace(versionName))
            {
                version.Name = versionName;
            }
            if (!StringUtils.IsNullOrWhiteSpace(installPath))
            {
                this.installPath = installPath;
                InitExecutablePath();
            }
            this.installDate = installDate;
        }

        /// <summary>
        /// The base records the install first. For types other than Link and Product that have a
        /// search path, the path derived from installPath, searchPath and exeName then replaces
        /// whatever executable path the base stored.
        /// </summary>
        public override bool OnInstall(string publisher, string name, string versionName, int versionCode, string installPath, string executablePath)
        {
            bool result = base.OnInstall(publisher, name, versionName, versionCode, installPath, executablePath);
            InitExecutablePath();
            return result;
        }
        /// <summary>
        /// Writes under HKLM at ProductionKeyPath\{production}\Packages\{id}; for example owner
        /// "p1" and package "m1" give ...\p1\Packages\m1. Failures, such as a lack of rights to
        /// write HKLM, are logged and not rethrown.
        /// </summary>
        public void SaveToRegistry()
        {
            string packageKeyPath;
            string productionId = owner.Id;
            if (owner.IsWAF)
            {
                // WAF owners are keyed by name rather than by Id.
                productionId = owner.Name; // waf组件的键值用名称来标记
            }
            packageKeyPath = ProductionManager.Instance.Productions.ProductionKeyPath +
                                string.Format(@"\{0}\Packages\{1}", productionId, id);
            try
            {
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(packageKeyPath))
                {
                    if (key != null)
                    {
                        RegistryProductStore node = new RegistryProductStore(key);
                        this.SaveToReg(node);
                    }
                }
            }
            catch(Exception ex)
            {
                Loger.Write("Save Package List to Registry Error: ", ex);
            }
        }
        /// <summary>
        /// Writes only identity, version, install path and date, plus the executable path. Name is
        /// the localized getter value, so it depends on the current language.
        /// </summary>
        private void SaveToReg(IProductionStoreNode node)
        {
            //ctor
            node.SetValue("Id", id);
            node.SetValue("Name", this.Name);
            node.SetValue("Version", version.Name);
            node.SetValue("VersionCode", version.Code);
            node.SetValue("InstallPath", installPath);
            node.SetValue("InstallDate", installDate.ToString("s", CultureInfo.InvariantCulture));
            // When the executable path is empty, no InstallName value is written and any earlier
            // value in the key stays.
            if(!string.IsNullOrEmpty(executablePath))
                node.SetValue("InstallName", executablePath);
        }

        /// <summary>
        /// 搜索实初始化路径
        /// 工具包的真实可执行文件路径
        /// </summary>
        private void InitExecutablePath()
        {           
            // Link and Product packages keep the executable path they were given, and an empty
            // search path leaves it unchanged.
            if (this.Type != PackageType.Link && this.Type != PackageType.Product && !string.IsNullOrEmpty(searchPath))
            {
                // For example "Addons\Tool;Legacy" uses only "Addons\Tool"; empty segments such as
                // ";;" are dropped.
                string[] searchPaths = searchPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (searchPaths.Length > 0)
                {
                    // The segment is expanded for the package's current version before the path is
                    // joined.
                    string realPath = ExecutableInfo.BuildRealPath(searchPaths[0], VersionName, VersionCode);
                    // The result is installPath, then the expanded search path, then exeName.
                    this.executablePath = Path.Combine(Path.Combine(installPath, realPath),exeName);
                }
            }
        }

        /// <summary>
        /// Supplies the stored exe arguments to the base class for launching.
        /// </summary>
        protected override string ExecuteArguments
        {
            get { return exeArgs; }
        }

        public Production Owner
        {
            get { return owner; }
        }

        #region dependency

        /// <summary>
        /// 是否为依赖包。例如"通用转换器"不能单独安装。
        /// </summary>
        /// <returns></returns>
        public bool IsReferenceOnly()
        {
            // Returns true when any dependency resolves, through the owner's package list, to a
            // package with the same moduleType, searchPath and exeName (compared
            // case-insensitively), that is, one that points at the same executable. An empty list
            // gives false.
            foreach (PackageDependency reference in dependencies)
            {
                // 由此package被安装，而生成的
                ProductionPackage package = owner.Packages.Find(reference.Id);
                if (package != null &&
                    package.moduleType == moduleType &&
                    string.Equals(package.searchPath, searchPath, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(package.exeName, exeName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Search

        /// <summary>
        /// Expands the first non-empty segment for the given version; when searchPath is null,
        /// empty or only separators, it is returned as is.
        /// </summary>
        private string GetFirstRealSearchPath(string versionName, int versionCode)
        {
            if (!string.IsNullOrEmpty(searchPath))
            {
                string[] searchPaths = searchPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (searchPaths.Length > 0)
                {
                    return ExecutableInfo.BuildRealPath(searchPaths[0], versionName, versionCode);
                }
            }
            return searchPath;
        }

        /// <summary>
        /// Empty versionName or zero versionCode fall back to this package's own values. Base roots
        /// are tried in order: the product executable directory, then the owner's running path
        /// (when it has one), then the package or owner install path. Without an exeName
        /// the base class check is used.
        /// </summary>
        public override bool IsInstalledVersion(string versionName, int versionCode)
        {
            // exist stays false on any path that does not set it, such as the branch without a
            // search path where the requested version differs from this package's own.
            bool exist = false;
            if (string.IsNullOrEmpty(versionName))
            {
                versionName = VersionName;
            }
            if (versionCode == 0)
            {
                versionCode = VersionCode;
            }
            if (!string.IsNullOrEmpty(exeName))
            {
                string ownerRunningPath = owner.RealRunningPath;
                string productExePath = owner.RealExecutablePath;
                string packageInstallPath = InstallPath;
                if (string.IsNullOrEmpty(packageInstallPath))
                {
                    packageInstallPath = owner.InstallPath;
                }
                // The product executable path takes priority; its directory is the base for the
                // search.
                if (!string.IsNullOrEmpty(productExePath))
                {
                    string productInstallPath = Path.GetDirectoryName(productExePath);
                    // Product和Package都没有账堆目录，所以搜索目录就是自已子目录
                    if (string.IsNullOrEmpty(searchPath) && !string.IsNullOrEmpty(executablePath))
                    {
                        // 当无searchpath时，并只有两级目录时，这里只能做smart search而已.
                        // 当版本一致时，才可以验证可执行文件是否存在
                        if (versionCode == VersionCode)
                        {
                            exist = File.Exists(executablePath);
                        }
                    }
                    else
                    {
                        //原因：搜索的时候不没有加版本搜索，导致搜索是，直接使用相对现在路径下Addons目录搜索，没有按指定的版本搜索
                        string realSearchPath = ExecutableInfo.BuildRealPath(searchPath, versionName, versionCode);
                        // The EndsWith check stops the relative path from being added twice; for
                        // example base "C:\P\Addons\1.0" with real path "Addons\1.0" is used
                        // unchanged.
                        if (!productInstallPath.EndsWith(realSearchPath))
                        {
                            productInstallPath = Path.Combine(productInstallPath, realSearchPath);
                        }
                        string packageRunningPath = Path.Combine(productInstallPath, exeName);
                        exist = File.Exists(packageRunningPath);
                    }
                }
                else if (!string.IsNullOrEmpty(ownerRunningPath))
                {
                    string packagePath = ownerRunningPath;
                    //原因：搜索的时候不没有加版本搜索，导致搜索是，直接使用相对现在路径下Addons目录搜索，没有按指定的版本搜索
                    string realSearchPath = ExecutableInfo.BuildRealPath(searchPath, versionName, versionCode);
                    if (!packagePath.EndsWith(realSearchPath))
                    {
                        packagePath = Path.Combine(packagePath, realSearchPath);
                    }
                    string packageRunningPath = Path.Combine(packagePath, exeName);
                    exist = File.Exists(packageRunningPath);
                }
                else if (!string.IsNullOrEmpty(packageInstallPath))
                {
                    //原因：搜索的时候不没有加版本搜索，导致搜索是，直接使用相对现在路径下Addons目录搜索，没有按指定的版本搜索
                    string realSearchPath = ExecutableInfo.BuildRealPath(searchPath, versionName, versionCode);
                    if (!packageInstallPath.EndsWith(realSearchPath))
                    {
                        packageInstallPath = Path.Combine(packageInstallPath, realSearchPath);
                    }
                    string packageRunningPath = Path.Combine(packageInstallPath, exeName);
                    exist = File.Exists(packageRunningPath);
                    //产品没有安装component的时候，安装了component，提示安装新版本，点击GO检测已安装了这个版本
                    if (exist && id== "com.syromex.waf.updater")
                    {
                        if(this.VersionCode < versionCode)
                            exist = false;
                    }
                }
                else
                {
                    // No usable base path at all, so the base class check decides.
                    exist = base.IsInstalledVersion(versionName, versionCode);
                }
            }
            else
            {
                exist = base.IsInstalledVersion(versionName, versionCode);
            }
            return exist;
        }

        /// <summary>
        /// 是否已安装。
        /// </summary>
        public override bool IsInstalled
        {
            get
            {
                // Checks this package's own version, which also avoids the empty-name and
                // zero-code fallbacks.
                return IsInstalledVersion(VersionName, VersionCode);
            }
        }

        #endregion Search

        #region Properties

        /// <summary>
        /// 当前语言的名称昵称
        /// </summary>
        public override string Name
        {
            get
            {
                // Tries the current language first, then "en-US", then the base name field; blank
                // entries count as missing.
                string name;
                dicNames.TryGetValue(ProductionManager.CurrentLanguage, out name);
                if (StringUtils.IsNullOrWhiteSpace(name))
                {
                    // 未配置过的语言，则使用英语
                    dicNames.TryGetValue("en-US", out name);
                }
                if (!StringUtils.IsNullOrWhiteSpace(name))
                {
                    return name;
                }

                return this.name;
            }
        }

        /// <summary>
        /// 对于场景中当前语言的描述
        /// </summary>
        public override string Description
        {
            get
            {
                // Same order as Name but without a base fallback, so the result can be null when
                // neither language has an entry.
                string text;
                dicDescn.TryGetValue(ProductionManager.CurrentLanguage, out text);
                if (StringUtils.IsNullOrWhiteSpace(text))
                {
                    dicDescn.TryGetValue("en-US", out text);
                }
                return text;
            }
        }
        public string SearchPath
        {
            get { return searchPath; }
        }
        /// <summary>
        /// Package组件是否为新版组件标准
        /// </summary>
        public bool IsNewComponentPackage
        {
            get
            {
                // True exactly when an exe name is set, which is also the condition under which
                // IsInstalledVersion searches on disk rather than deferring to the base.
                return !string.IsNullOrEmpty(exeName);
            }
        }

        public string ExeName
        {
            get { return exeName; }
            // Setting this does not rebuild the executable path; that happens only when
            // InitExecutablePath next runs.
            set { exeName = value; }
        }
        /// <summary>
        /// 启动组件的参数
        /// </summary>
        public string ExeArgs
        {
            get { return exeArgs; }
        }

        /// <summary>
        /// 背景，如果waf的更新器为空，那么取product的后台
        /// </summary>
        public string BackgroundUrl
        {
            get { return backgroundUrl; }
        }

        public Size BackgroundSize
        {
            get { return backgroundSize; }
        }

        public string ForeColor
        {
            get { return foreColor; }
        }

        public string BackColor
        {
            get { return backColor; }
        }

        /// <summary>
        /// State of package.
        /// </summary>
        public PackageState State
        {
            get { return state; }
        }

        /// <summary>
        /// order_index
        /// </summary>
        public int OrderIndex
        {
            get { return orderIndex; }
            // Changes only the in-memory order; the value is persisted by the next Save.
            set { orderIndex = value; }
        }

        /// <summary>
        /// Package类型
        /// </summary>
        public PackageType Type
        {
            get { return type; }
        }

        /// <summary>
        /// group-id
        /// </summary>
        public int GroupId
        {
            get { return groupId; }
        }

        /// <summary>
        /// curLanguage对应的组名
        /// </summary>
        public string GroupName
        {
            get
            {
                // No "en-US" fallback here, unlike Name and Description, so the result is null for
                // a language without a group name.
                string text2;
                dicGroupNames.TryGetValue(ProductionManager.CurrentLanguage, out text2);
                return text2;
            }
        }

        /// <summary>
        /// 获得包的名称昵称
        /// </summary>
        /// <param name="languageId"></param>
        /// <returns></returns>
        public string GetName(string languageId)
        {
            // Exact lookup for the given language with no fallback; null when it is absent.
            string text;
            dicNames.TryGetValue(languageId, out text);
            return text;
        }

        /// <summary>
        /// 作为WAF Product或WAF Component时，对于场景中当前语言的描述；否则返回空。
        /// </summary>
        /// <returns></returns>
        public string GetDescription(string languageId)
        {
            // Exact lookup with no fallback; null when the language has no description.
            string text;
            dicDescn.TryGetValue(languageId, out text);
            return text;
        }

        /// <summary>
        /// curLanguage对应的组名
        /// </summary>
        public string GetGroupName(string languageId)
        {
            string text2;
            dicGroupNames.TryGetValue(languageId, out text2);
            return text2;
        }

        #endregion Properties

        #region IProductionPackage2
        /// <summary>
        /// Returns the live collection held by this package, so changes made through it affect
        /// later Save calls and IsReferenceOnly.
        /// </summary>
        public IPackageDependencyCollection Dependencies
        {
            get { return this.dependencies; }
        }

        /// <summary>
        /// The live dictionary that the Name getter, Save and both Load overloads use.
        /// </summary>
        public INameStringDictionary Names
        {
            get { return this.dicNames; }
        }

        public INameStringDictionary Descriptions
        {
            get { return this.dicDescn; }
        }

        public INameStringDictionary GroupNames
        {
            get { return dicGroupNames; }
        }
        #endregion IProductionPackage2
    }
}
