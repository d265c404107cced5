/*
 * Describes installable tool modules loaded from production store nodes and decides whether each
 * one is installed. ToolModule.Load reads the id, texts, version, executable, file list,
 * dependencies and install data from a node. IsInstalledVersion then resolves the search path
 * template, checks that every listed file exists under the install path, and recursively checks
 * each dependency module found through the owning ToolBoxManager. Dependencies are held as
 * ModuleDependency entries in a collection searched case-insensitively. The private helpers walk
 * the dependency graph depth first, either to gather the library and executable modules in use or
 * to list the ids of modules that are not installed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Modules;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Modules
{
    //模块依赖设置
    internal class ModuleDependency : IModuleDependency
    {
        private string id;
        private ModuleVersionInfo version;

        /// <summary>
        /// An empty version name and code 0, as passed by Add(id), make the version checks fall
        /// back to the target module's own version.
        /// </summary>
        public ModuleDependency(string id, string versionName, int versionCode)
        {
            this.id = id;

            this.version.Name = versionName;
            this.version.Code = versionCode;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", id, this.VersionName, this.VersionCode.ToString());
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public ModuleVersionInfo Version
        {
            get { return version; }
        }

        public string VersionName
        {
            get { return version.Name; }
            set { version.Name = value; }
        }

        public int VersionCode
        {
            get { return version.Code; }
            set { version.Code = value; }
        }
    }

    //依赖模块的集合
    internal class ModuleDependencyCollection : List<IModuleDependency>, IModuleDependencyCollection
    {
        /// <summary>
        /// Hides the list indexer to return ModuleDependency; reading an element of another
        /// IModuleDependency type throws InvalidCastException.
        /// </summary>
        public new ModuleDependency this[int index]
        {
            get { return (ModuleDependency)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Returns the first entry whose Id matches ignoring case, or null; the cast throws if that
        /// entry is not a ModuleDependency.
        /// </summary>
        public new ModuleDependency Find(string id)
        {
            foreach (IModuleDependency module in this)
            {
                if (string.Equals(module.Id, id, StringComparison.OrdinalIgnoreCase))
                    return (ModuleDependency)module;
            }
            return null;
        }

        public bool Contains(string id)
        {
            foreach (IModuleDependency module in this)
            {
                if (string.Equals(module.Id, id, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds without a duplicate check, so the same id can appear more than once, and Find then
        /// returns the first occurrence.
        /// </summary>
        public ModuleDependency Add(string id)
        {
            ModuleDependency module = new ModuleDependency(id, string.Empty, 0);
            base.Add(module);
            return module;
        }

        public ModuleDependency Add(string id, string versionName, int versionCode)
        {
            ModuleDependency module = new ModuleDependency(id, versionName, versionCode);
            base.Add(module);
            return module;
        }
    }

    //工具模块.
    internal class ToolModule : IToolModule
    {
        /// <summary>
        /// Supplies the production install path and the module list used for dependency lookups.
        /// </summary>
        private ToolBoxManager owner;
        private string id;
        private string name;
        private string desc;
        /// <summary>
        /// Filled by IsInstalledVersion: the per-file branch sets it only while it is empty, and
        /// the other branches overwrite it on each call.
        /// </summary>
        private string executablePath;
        private string searchPath;
        private string executableName;
        private string executableArgs;
        private ModuleType moduleType;
        private DateTime installDate;
        private string installPath;
        /// <summary>
        /// Result of the last check run with dependencies.
        /// </summary>
        private bool saveInstalled;
        private bool isPreset;
        /// <summary>
        /// True while this module is checking its dependencies, so a dependency cycle that leads
        /// back here skips the dependency step instead of recursing endlessly.
        /// </summary>
        private bool checkingDependencies;

        private ModuleVersionInfo versionInfo = new ModuleVersionInfo();
        private ModuleDependencyCollection dependencies = new ModuleDependencyCollection();
        private List<string> files = new List<string>();

        public ToolModule(ToolBoxManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Missing values fall back to empty strings or 0, and unrecognised ModuleType text becomes
        /// Unknown.
        /// </summary>
        public virtual void Load(IProductionStoreNode node)
        {
            id = node.GetValue("Id", string.Empty);

            IProductionStoreNode names = node.OpenChild("Name");
            if (names != null)
            {
                // Each non-empty child value overwrites the previous one, so the last non-empty
                // name wins; with none, name keeps its earlier value.
                foreach (IProductionStoreNode nameNode in names.Childrens)
                {
                    string value = nameNode.Value as string;
                    if (!String.IsNullOrEmpty(value))
                        name = value;
                }
            }

            IProductionStoreNode descriptions = node.OpenChild("Description");
            if (descriptions != null)
            {
                // Same rule as for names: the last non-empty entry is kept.
                foreach (IProductionStoreNode descNode in descriptions.Childrens)
                {
                    string value = descNode.Value as string;
                    if (!String.IsNullOrEmpty(value))
                        desc = value;
                }
            }

            searchPath = node.GetValue("SearchPath", string.Empty);
            versionInfo.Name = node.GetValue("Version", string.Empty);
            versionInfo.Code = node.GetValue("VersionCode", 0);
            executableName = node.GetValue("ExecutableName", string.Empty);
            executableArgs = node.GetValue("ExecutableArgs", string.Empty);
            moduleType = ModuleTypeFromString(node.GetValue("ModuleType", string.Empty));

            // 默认为main文件
            this.files.Clear();
            // The executable is listed first, so IsInstalledVersion checks it before the extra
            // files and records its path first.
            if (!string.IsNullOrEmpty(executableName))
            {
                this.files.Add(executableName);
            }

            // 其它文件
            string files = node.GetValue("Files", string.Empty);
            if (!string.IsNullOrEmpty(files))
            {
                // Either ';' or ':' separates entries, and empties and exact duplicates are
                // dropped; e.g. "a.dll;b.dll:a.dll" with executable "t.exe" gives t.exe, a.dll,
                // b.dll.
                string[] items = files.Split(new char[] { ';', ':' });
                foreach (string item in items)
                {
                    if (!string.IsNullOrEmpty(item) && !this.files.Contains(item))
                        this.files.Add(item);
                }
            }

            IProductionStoreNode dependencies = node.OpenChild("Dependencies");
            if (dependencies != null)
            {
                // The old list is cleared only when the node has a Dependencies child, and only
                // children named Dependency, in any letter case, are kept.
                this.dependencies.Clear();
                foreach (IProductionStoreNode itemNode in dependencies.Childrens)
                {
                    if (string.Equals(itemNode.Name, "Dependency", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.dependencies.Add(new ModuleDependency(itemNode.GetValue("Id", string.Empty),
                                itemNode.GetValue("VersionName", string.Empty), itemNode.GetValue("VersionCode", 0)));
                    }
                }
            }

            installPath = node.GetValue("InstallPath", string.Empty);
            // The value is turned into text with the invariant culture before it is parsed.
            string pd = System.Convert.ToString(node.GetValue("InstallDate", string.Empty), CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(pd))
            {
                // Tries the framework's own parser first, then the sortable "s" pattern
                // yyyy-MM-ddTHH:mm:ss; if both fail, TryParseExact leaves installDate at
                // DateTime.MinValue.
                if (!DateTimeUtils.TryDateTimeFromString(pd, DateTimeStyles.AssumeLocal, out installDate))
                {
                    try
                    {
                        DateTime.TryParseExact(pd, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
                    } catch(Exception eX)
                    {
                        Loger.Write(eX);
                    }
                }
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "EXE" or an empty value gives Unknown.
        /// </summary>
        public static ModuleType ModuleTypeFromString(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                switch (value)
                {
                    case "exe":
                        return ModuleType.Executable;
                    case "lib":
                        return ModuleType.Library;
                    case "res":
                        return ModuleType.Resource;
                    case "link":
                        return ModuleType.Link;
                    case "product":
                        return ModuleType.Product;
                    default:
                        break;
                }
            }
            return ModuleType.Unknown;
        }

        public ToolBoxManager Owner
        {
            get { return owner; }
        }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return desc; }
            set { desc = value; }
        }

        public string VersionName
        {
            get { return versionInfo.Name; }
            set { versionInfo.Name = value; }
        }

        public int VersionCode
        {
            get { return versionInfo.Code; }
            set { versionInfo.Code = value; }
        }

        /// <summary>
        /// 是否预置模块
        /// </summary>
        public bool IsPreset { get { return this.isPreset; } set { this.isPreset = value; } }

        /// <summary>
        /// Checks this module's own version, including its dependencies, each time the property is
        /// read.
        /// </summary>
        public bool IsInstalled
        {
            get { return IsInstalledVersion(VersionName, VersionCode, true); }
        }

        public DateTime InstallDate
        {
            get { return installDate; }
            set { installDate = value; }
        }

        public string InstallPath
        {
            get { return installPath; }
            set { installPath = value; }
        }

        public string SearchPath
        {
            get { return searchPath; }
            set { searchPath = value; }
        }

        public ModuleType ModuleType
        {
            get { return moduleType; }
            set { moduleType = value; }
        }

        public ModuleDependencyCollection Dependencies
        {
            get { return dependencies; }
        }

        IModuleDependencyCollection IToolModule.Dependencies
        {
            get { return dependencies; }
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}",
                id, this.Name, searchPath, executableName);
        }

        #region Link infomation
    
        public string ExecutableName
        {
            get { return executableName; }
            set { executableName = value; }
        }

        public string ExecutableArgs
        {
            get { return executableArgs; }
            set { executableArgs = value; }
        }

        #endregion

        public ICollection<string> Files
        {
            get { return files; }
        }

        /// <summary>
        /// Fills placeholders in one search path entry. {version} takes the raw name;
        /// {shortversion} and {threeversion} both take three fields and {twoversion} takes two
        /// fields of the four-field version; {versioncode}, {fonts}, {windows}, {appdata} and
        /// {programdata} take the code and system folders. E.g. "tools\{version}\{versioncode}"
        /// with "1.2.3" and 7 gives "tools\1.2.3\7".
        /// </summary>
        private static string BuildRealSearchPath(string searchPath, string versionName, int versionCode)
        {
            StringBuilder sb = new StringBuilder(searchPath);
            Version version;


            if (!string.IsNullOrEmpty(versionName))
            {
                sb.Replace("{version}", versionName);
                // If the name does not parse as a Version, the field placeholders stay unreplaced,
                // while {version} has already been substituted.
                try
                {
                    // four field
                    version = VersionHelper.GetFourFieldVersion(new Version(versionName));
                    sb.Replace("{shortversion}", version.ToString(3));
                    // three field
                    sb.Replace("{threeversion}", version.ToString(3));
                    // two field
                    sb.Replace("{twoversion}", version.ToString(2));
                }
                catch (ArgumentException)
                {
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            sb.Replace("{versioncode}", versionCode.ToString(CultureInfo.InvariantCulture));

            // {fonts} becomes the Fonts folder under the WINDIR environment variable.
            string windowsFolder = System.Environment.GetEnvironmentVariable("WINDIR");
            sb.Replace("{fonts}", Path.Combine(windowsFolder, "Fonts"));
            sb.Replace("{windows}", windowsFolder);

            sb.Replace("{appdata}", System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.ApplicationData));
            sb.Replace("{programdata}", System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.CommonApplicationData));

            return sb.ToString();
        }

        /// <summary>
        /// The module type decides the test: files on disk for Executable, Library and Resource,
        /// the production's state for Product, always true for Link and false for Unknown. An empty
        /// versionName or a code of 0 means this module's own version.
        /// </summary>
        public bool IsInstalledVersion(string versionName, int versionCode,  bool checkDependencies)
        {
            bool isInstalled = false;
            switch (moduleType)
            {
                case global::Syromex.AppFramework.Modules.ModuleType.Executable:
                case global::Syromex.AppFramework.Modules.ModuleType.Library:
                case global::Syromex.AppFramework.Modules.ModuleType.Resource:
                    // An empty install path is filled in permanently from the owning production.
                    if (string.IsNullOrEmpty(installPath))
                        installPath = owner.Production.InstallPath;

                    // A file-based module with no listed files counts as installed without any
                    // disk check.
                    isInstalled = true;

                    if (files.Count > 0)
                    {
                        // empty to default
                        if(string.IsNullOrEmpty(versionName))
                            versionName = this.VersionName;
                        if(versionCode == 0)
                            versionCode = this.VersionCode;

                        if (!string.IsNullOrEmpty(searchPath))
                        {
                            // Only the first non-empty entry is used; e.g. ";;" leaves no entries,
                            // and the executable is then looked up directly under installPath.
                            string[] paths = searchPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            if (paths.Length > 0)
                            {
                                string realSearchPath = BuildRealSearchPath(paths[0],
                                        versionName, versionCode);
                                // Every file must exist under installPath\realSearchPath; the
                                // first missing file ends the loop with false.
                                foreach (string fileName in files)
                                {
                                    string moduleFilePath = Path.Combine(installPath,
                                            Path.Combine(realSearchPath, fileName));
                                    if (string.IsNullOrEmpty(executablePath))
                                        executablePath = moduleFilePath;
                                    isInstalled = File.Exists(moduleFilePath);
                                    if (!isInstalled)
                                        break;
                                }
                            }
                            else
                            {
                                executablePath = Path.Combine(installPath, executableName);
                                isInstalled = File.Exists(executablePath);
                            }
                        }
                        else
                        {
                            executablePath = Path.Combine(installPath, executableName);
                            isInstalled = File.Exists(executablePath);
                        }
                    }

                    if (isInstalled)
                    {
                        // Dependencies are checked only when asked for and not already in progress
                        // for this module. Ids not found in the owner's module list are skipped,
                        // and the first uninstalled dependency makes the result false.
                        if (checkDependencies && !checkingDependencies)
                        {
                            checkingDependencies = true;
                            try
                            {
                            foreach (IModuleDependency item in dependencies)
                            {
                                ToolModule module = owner.Modules.Find(item.Id);
                                if (module != null)
                                {
                                    isInstalled = module.IsInstalledVersion(item.VersionName, item.VersionCode,
                                        checkDependencies);
                                    if (!isInstalled)
                                        break;
                                }
                            }
                            }
                            finally
                            {
                                // Reset in finally so that an exception during a dependency check
                                // does not leave the module skipping its dependencies on later
                                // calls.
                                checkingDependencies = false;
                            }
                        }
                    }
                    break;
                case global::Syromex.AppFramework.Modules.ModuleType.Product:
                    if (!string.IsNullOrEmpty(id))
                        isInstalled = ProductionManager.Instance.GetProduction(0, id).IsInstalled;
                    break;
                case global::Syromex.AppFramework.Modules.ModuleType.Link:
                    isInstalled = true;
                    break;
            }
            // Only checks run with dependencies update the saved state.
            if (isInstalled != saveInstalled)
            {
                if (checkDependencies)
                    saveInstalled = isInstalled;
            }

            return isInstalled;
        }

        public bool NeedDownload
        {
            get 
            {
                // Links never need a download; other types need one when the full installed check
                // fails.
                return this.ModuleType != ModuleType.Link && !IsInstalled;
            }
        }

        /// <summary>
        /// Depth-first walk: each dependency that is a Library or Executable in allModulesDict is
        /// recorded under its id plus version code, and then its own dependencies are walked. A key
        /// seen before is skipped, which also stops cycles.
        /// </summary>
        private static void GetDependencyModules(Dictionary<string, IToolModule> allModulesDict, IToolModule module,
            Dictionary<string, UsedModuleInfo> usedModuleDict)
        {
            string id;
            IToolModule depModule;
            foreach (IModuleDependency item in module.Dependencies)
            {
                id = item.Id;
                if (string.IsNullOrEmpty(id))
                    continue;

                if (!allModulesDict.TryGetValue(id, out depModule))
                    continue;

                // 跳过产品
                if (depModule.ModuleType != ModuleType.Library && depModule.ModuleType != ModuleType.Executable)
                    continue;

                // E.g. id "core" with code 3 gives "core3"; the same id at another code is
                // recorded separately.
                string key = id + item.VersionCode.ToString(CultureInfo.InvariantCulture);
                if (usedModuleDict.ContainsKey(key))
                    continue;

                usedModuleDict[key] = new UsedModuleInfo(item, depModule);

                GetDependencyModules(allModulesDict, depModule, usedModuleDict);
            }
        }

        /// <summary>
        /// 通过当前模块的依赖关系查询所需的所有依赖模块.
        /// 算法：根据依赖从小到大查找所有依赖模块。（采用深度优先搜索算法）
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, UsedModuleInfo> GetDependencyModules()
        {
            // The root is stored under its bare Id, so it does not collide with the id-plus-code
            // keys of dependencies.
            Dictionary<string, IToolModule> allModulesDict = this.Owner.Modules.GetDict();
            Dictionary<string, UsedModuleInfo> usedModuleDict = new Dictionary<string, UsedModuleInfo>();

            // 依赖总是定义为本模块依赖其他模块，当前模块的ID和版本号已经知道了。
            usedModuleDict.Add(this.Id,new UsedModuleInfo(this.id, this.searchPath, this.VersionName, this.VersionCode));

            GetDependencyModules(allModulesDict, this, usedModuleDict);

            return usedModuleDict;
        }

        /// <summary>
        /// 这个接口实际上没有使用
        /// </summary>
        /// <returns></returns>
        private string[] GetAllNeedModules()
        {
            // Ids come out dependencies first, in discovery order, with this module appended last
            // when its own files are missing. These checks skip dependencies because the walk
            // already covers them.
            Dictionary<string, int> idDict = new Dictionary<string, int>();
            List<string> ids = new List<string>();

            // 递归添加所有模块的依赖。
            GetNeedModules(idDict, ids);

            if (!IsInstalledVersion(VersionName, VersionCode, false))
            {
                if (!idDict.ContainsKey(id))
                {
                    idDict.Add(id, 1);
                    ids.Add(id);
                }
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Adds each found dependency that is not installed at the required version, then recurses
        /// into it whether it is installed or not; idDict keeps each id only once.
        /// </summary>
        private void GetNeedModules(Dictionary<string, int> idDict, List<string> ids)
        {
            ToolModule module;
            string id;
            foreach (IModuleDependency item in dependencies)
            {
                id = item.Id;
                module = owner.Modules.Find(id);
                if (module != null)
                {
                    if (!module.IsInstalledVersion(item.VersionName, item.VersionCode, false))
                    {
                        if (!idDict.ContainsKey(id))
                        {
                            idDict.Add(id, 1);
                            ids.Add(id);
                        }
                    }

                    module.GetNeedModules(idDict, ids);
                }
            }
        }

        /// <summary>
        /// Record of one module in use, with the version actually needed.
        /// </summary>
        private class UsedModuleInfo
        {
            public string Id;
            public string SearchPath;
            public string VersionName;
            public int VersionCode;

            public UsedModuleInfo(string id, string searchPath, string versionName, int versionCode)
            {
                this.SearchPath = searchPath;
                this.Id = id;
                this.VersionName = versionName;
                this.VersionCode = versionCode;
            }

            /// <summary>
            /// Takes the version from the dependency, falling back to the module's own name when
            /// that is empty and to its own code when that is 0.
            /// </summary>
            public UsedModuleInfo(IModuleDependency dependency, IToolModule module)
            {
                this.SearchPath = module.SearchPath;
                this.Id = dependency.Id;
                this.VersionName = string.IsNullOrEmpty(dependency.VersionName) ? module.VersionName : dependency.VersionName;
                this.VersionCode = dependency.VersionCode == 0 ? module.VersionCode : dependency.VersionCode;
            }

            public override string ToString()
            {
                return string.Format("{0}, {1}, {2}, {3}", this.Id, this.SearchPath, this.VersionName, this.VersionCode);
            }
        }
    }
}
