/*
 * Keeps one production's package list in step with its stores. A local load reads the registry and
 * then the XML file, sending every entry through Get, so an id not yet listed becomes a new
 * package. DoLoad queues that local load together with a module-list task whose result is merged
 * the same way. Saving writes the given package's registry key and then rewrites the whole XML
 * file from the list. Deleting drops the package from the list and the registry before that
 * rewrite. The loaders and Get lock SyncRoot, and because C# locks are re-entrant, Get can run
 * inside a loader's lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// The packages of one production. Installed packages are kept in the production's
    /// Packages registry key (written by ProductionPackage.SaveToRegistry) and in an XML file
    /// under Config.PackagesStorePath; the server's module list adds the packages on offer.
    /// </summary>
    internal class ProductionPackageCollection : SyncCustomCollection<ProductionPackage, IProductionPackage>, IProductionPackageCollection, IProductionStoreable
    {
        internal const string PackageNodeName = "Package";
        private Production owner;

        public ProductionPackageCollection(Production owner)
        {
            this.owner = owner;
            this.autoClear = false;
            this.languageSensitive = true;
        }

        public IProductionPackage this[int index]
        {
            get { return this.list[index]; }
        }

        private string StorePath
        {
            get { return Config.GetPackagesStorePath(owner.Id); }
        }

        private string RegistryPath
        {
            // Same key as ProductionPackage.SaveToRegistry: WAF is keyed by name.
            get
            {
                // For example, a production with Id 42 that is not WAF gets ProductionKeyPath
                // followed by \42\Packages; RequestDelete appends a further \ and the package id.
                return ProductionManager.Instance.Productions.ProductionKeyPath +
                    string.Format(@"\{0}\Packages", owner.IsWAF ? owner.Name : owner.Id);
            }
        }

        #region Find

        public ProductionPackage Find(string id)
        {
            // A linear, case-insensitive scan that returns the first match or null. It reads the
            // list without taking SyncRoot, unlike Get.
            foreach (ProductionPackage item in this.list)
            {
                if (string.Equals(item.Id, id, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            return null;
        }

        IProductionPackage IProductionPackageCollection.Find(string id)
        {
            return Find(id);
        }

        /// <summary>
        /// Finds the package by id, and by executable path when one is given and the package has
        /// one; a package that is not there yet is added, so this never returns null.
        /// </summary>
        public IProductionPackage Get(string id, string executablePath)
        {
            lock (SyncRoot)
            {
                foreach (ProductionPackage item in this.list)
                {
                    // An empty path on either side matches any package of that id. The loaders all
                    // pass string.Empty, so every source merges into the first package with that
                    // id; two packages of one id stay apart only when both have different
                    // non-empty paths.
                    if (string.Equals(item.Id, id, StringComparison.OrdinalIgnoreCase) &&
                        (string.IsNullOrEmpty(executablePath) || string.IsNullOrEmpty(item.ExecutablePath) ||
                         PathUtils.PathEqual(item.ExecutablePath, executablePath)))
                        return item;
                }
                // The search and the add run under one lock, so concurrent Get calls for the same
                // id and path add only one package.
                ProductionPackage package = new ProductionPackage(owner, this, id);
                Add(package);
                return package;
            }
        }

        #endregion

        #region Load

        protected override IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            MultiAsyncTask mtasks = new MultiAsyncTask(null, userState);
            // BaseOnLoad hangs on the batch's Completed event and LoadRemotePackages on the
            // module-list task's own. This method only queues the batch and returns it without
            // waiting.
            mtasks.Completed += new AsyncTaskCompletedEventHandler(BaseOnLoad);
            ModuleListLoadTask remoteLoader = new ModuleListLoadTask(owner);
            remoteLoader.Completed += new AsyncTaskCompletedEventHandler(LoadRemotePackages);
            // The local store first: what the module list gives then wins over what was stored.
            mtasks.Add(new AsyncTask(LoadLocal, null));
            mtasks.Add(remoteLoader);
            WasRequestTask.Scheduler.Add(mtasks);
            return mtasks;
        }

        private bool LoadLocal(AsyncTask task, object userState)
        {
            return Load();
        }

        private void LoadRemotePackages(object sender, AsyncTaskCompletedEventArgs e)
        {
            // A failed module-list request leaves the list as the local load built it.
            if (e.Status != TaskCompletedStatus.Success)
                return;
            // Keyed by module like the app list, or a plain array.
            JObject byKey = e.Result as JObject;
            // For example, {"a":{...},"b":{...}} yields its two values; a result that is neither a
            // JObject nor a JArray ends the merge here.
            IEnumerable<JToken> modules = byKey != null ? byKey.PropertyValues() : e.Result as JArray;
            if (modules == null)
                return;
            lock (SyncRoot)
            {
                foreach (JToken module in modules)
                {
                    JObject node = module as JObject;
                    if (node == null)
                        continue;
                    // Each module is merged in its own try, so a bad entry is logged and the rest
                    // still load.
                    try
                    {
                        ProductionPackage package = (ProductionPackage)Get(node.Value<string>("module_id"), string.Empty);
                        package.Load(node);
                    }
                    catch (Exception ex)
                    {
                        Loger.Write("Load Package Error: ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the installed packages: the registry first, then the XML file.
        /// </summary>
        public bool Load()
        {
            lock (SyncRoot)
            {
                // Registry before XML: for a package in both, its Load runs on the registry node
                // first and on the XML node second. Both loaders log their errors inside their try
                // blocks.
                LoadFromRegistry();
                LoadFromXml();
                return true;
            }
        }

        private void LoadFromRegistry()
        {
            try
            {
                // The key is opened read-only; a missing key gives null and loads nothing. Each
                // subkey name is taken as a package id.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryPath, false))
                {
                    if (key != null)
                    {
                        RegistryProductStore store = new RegistryProductStore(key);
                        foreach (string name in store.GetChildren())
                        {
                            using (IProductionStoreNode node = store.OpenChild(name))
                            {
                                if (node != null)
                                    ((ProductionPackage)Get(name, string.Empty)).Load(node);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Load Package List from Registry Error: ", ex);
            }
        }

        public void LoadFromXml()
        {
            lock (SyncRoot)
            {
                string path = StorePath;
                // With no file, the list keeps only what the registry gave.
                if (!File.Exists(path))
                    return;
                try
                {
                    XmlDocument doc = XmlFileUtils.Load(path, Encoding.UTF8);
                    XmlProductStore store = new XmlProductStore(doc.DocumentElement);
                    foreach (IProductionStoreNode node in store.Childrens)
                    {
                        // Only children named Package count, in any case; one without an Id is
                        // skipped.
                        if (!string.Equals(node.Name, PackageNodeName, StringComparison.OrdinalIgnoreCase))
                            continue;
                        string id = node.GetValue("Id", string.Empty);
                        if (!string.IsNullOrEmpty(id))
                            ((ProductionPackage)Get(id, string.Empty)).Load(node);
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("Load Package List Error: ", ex);
                    // Any failure, including one thrown by a package's Load, deletes the file, so
                    // the next SaveToXml writes it anew. Packages read before the failure stay
                    // listed.
                    FileUtils.SafeDeleteFile(path);
                }
            }
        }

        #endregion

        #region Save

        private bool SaveToXml()
        {
            lock (SyncRoot)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document resolves no external resources.
                    doc.XmlResolver = null;
                    XmlElement root = doc.CreateElement("Packages");
                    doc.AppendChild(root);
                    XmlProductStore store = new XmlProductStore(root);
                    // Every listed package is written, so the file mirrors the whole list, not
                    // just changed entries.
                    foreach (ProductionPackage item in this.list)
                    {
                        item.Save(store.CreateChild(PackageNodeName));
                    }
                    XmlFileUtils.Save(doc, StorePath, Encoding.UTF8, FileEncryptAlgorithm.AES);
                    return true;
                }
                catch (Exception ex)
                {
                    Loger.Write("Save Package List Error: ", ex);
                    // Errors are logged and reported as false, never thrown to the caller.
                    return false;
                }
            }
        }

        public void DeleteFile()
        {
            FileUtils.SafeDeleteFile(StorePath);
        }

        public void RemoveRegistry()
        {
            try
            {
                // The false argument makes a missing key no error; other failures are logged.
                Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            }
            catch (Exception ex)
            {
                Loger.Write("Remove Package List from Registry Error: ", ex);
            }
        }

        #endregion

        #region IProductionStoreable

        public bool RequestLoad(InstallableInfo item)
        {
            // The item is ignored; the full registry-then-XML load runs.
            return Load();
        }

        public bool RequestSave(InstallableInfo item)
        {
            // Only a ProductionPackage writes its registry key; the XML file is rewritten for any
            // item, null included.
            ProductionPackage package = item as ProductionPackage;
            if (package != null)
                package.SaveToRegistry();
            return SaveToXml();
        }

        /// <summary>
        /// Forgets the package: out of the list, its registry key and the XML file.
        /// </summary>
        public bool RequestDelete(InstallableInfo item)
        {
            ProductionPackage package = item as ProductionPackage;
            if (package != null)
            {
                lock (SyncRoot)
                {
                    // The package is removed under the lock, then its registry key RegistryPath\Id
                    // is deleted. The XML save below still runs when that delete fails, and also
                    // for an item that is not a ProductionPackage.
                    list.Remove(package);
                }
                try
                {
                    Registry.LocalMachine.DeleteSubKeyTree(RegistryPath + @"\" + package.Id, false);
                }
                catch (Exception ex)
                {
                    Loger.Write("Remove Package from Registry Error: ", ex);
                }
            }
            return SaveToXml();
        }

        #endregion
    }
}
