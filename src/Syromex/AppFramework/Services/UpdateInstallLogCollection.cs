/*
 * Keeps a persistent list of installed update records in an XML file at
 * Config.PackageInstallLogPath. Refresh reads the file's Package elements into the list, and every
 * later add or remove rewrites the whole file through Save. The isLoading flag suppresses those
 * saves while the file is being read, so loading does not rewrite it once per record. The
 * IsUpdateInstalled overloads look records up by package id and type, optionally narrowed to an
 * exact version and an install path.
 */
using System;
using System.IO;
using System.Xml;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    class UpdateInstallLogCollection : CustomCollection<UpdateInstallLog, IUpdateInstallLog>, IUpdateInstallLogCollection
    {
        private const String PackageNodeName = "Package";
        /// <summary>
        /// Set only inside LoadFromXml(store) under SyncRoot, and read by OnAdded and OnRemoved.
        /// </summary>
        private Boolean isLoading = false;

        public IUpdateInstallLog this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift indices that are still to be visited. Each
        /// removal triggers a save of the whole file.
        /// </summary>
        public void RemoveProductionPackage(String pid)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                IUpdateInstallLog item = this[i];
                if (String.Equals(item.ProductionId, pid, StringComparison.OrdinalIgnoreCase))
                {
                    this.RemoveAt(i);
                }
            }
        }

        public Boolean IsUpdateInstalled(String id, UpdatePackageType packageType)
        {
            foreach (UpdateInstallLog install in this)
            {
                // This overload compares ids with current-culture rules; the other two overloads
                // compare ordinally.
                if (String.Equals(install.PackageId, id
                        , StringComparison.CurrentCultureIgnoreCase) && install.PackageType == packageType)
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean IsUpdateInstalled(String id, UpdatePackageType packageType, String versionName, Int32 versionCode)
        {
            foreach (UpdateInstallLog install in this)
            {
                // Matches only the exact version, where CompareVersion returns 0.
                if (String.Equals(install.PackageId, id, StringComparison.OrdinalIgnoreCase)
                    && install.PackageType == packageType && install.CompareVersion(versionName, versionCode) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public Boolean IsUpdateInstalled(String id, UpdatePackageType packageType, String versionName, Int32 versionCode,
            String installPath)
        {
            foreach (UpdateInstallLog install in this)
            {
                if (String.Equals(install.PackageId, id, StringComparison.OrdinalIgnoreCase)
                    && install.PackageType == packageType && install.CompareVersion(versionName, versionCode) == 0
                    && String.Equals(install.InstallPath, installPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnAdded(UpdateInstallLog item)
        {
            base.OnAdded(item);
            if (!this.isLoading)
            {
                this.Save();
            }
        }

        public override void OnRemoved(UpdateInstallLog item)
        {
            base.OnRemoved(item);
            if (!this.isLoading)
            {
                this.Save();
            }
        }

        public void Refresh()
        {
            LoadFromXml();
        }

        private void LoadFromXml()
        {
            String filePath = Config.PackageInstallLogPath;
            try
            {
                // A missing file leaves the list as it is.
                if (File.Exists(filePath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document does not fetch external DTDs or entities
                    // while loading.
                    doc.XmlResolver = null;
                    doc.Load(filePath);
                    XmlElement root = doc.DocumentElement;
                    if (root != null)
                    {
                        XmlProductStore store = new XmlProductStore(root);
                        this.LoadFromXml(store);
                    }
                }
            }
            catch(Exception e)
            {
                // Any read or parse failure is logged and the file is deleted, so the next Save
                // starts from a new file. Records added before the failure stay in the list.
                Loger.Write("Load UpdateInstallLog Error: " ,e);
                FileUtils.SafeDeleteFile(filePath);
            }
        }

        private void LoadFromXml(IProductionStoreNode store)
        {
            // SaveToXml(store) takes the same lock, so a save cannot enumerate the list halfway
            // through a load.
            lock (SyncRoot)
            {
                this.isLoading = true;
                try
                {
                    foreach (IProductionStoreNode node in store.Childrens)
                    {
                        // Child elements are matched to "Package" case-insensitively; other
                        // elements are ignored.
                        if (String.Equals(node.Name, PackageNodeName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            UpdateInstallLog update = new UpdateInstallLog(node);
                            update.Load(node);
                            this.Add(update);
                        }
                    }
                }
                finally
                {
                    // Reset in finally so a failing node does not leave later adds unsaved.
                    this.isLoading = false;
                }
            }
        }

        public Boolean Save()
        {
            bool state = SaveToXml();
            return state;
        }

        private Boolean SaveToXml()
        {
            Boolean ret = false;
            try
            {
                String filePath = Config.PackageInstallLogPath;
                FileInfo file = new FileInfo(filePath);
                // Creates the folder on the first save.
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlElement root = doc.CreateElement("InstalledPackages");
                doc.AppendChild(root);
                XmlProductStore store = new XmlProductStore(root);
                ret = this.SaveToXml(store);
                // The file is written only if every record received a child node; otherwise the
                // file on disk is left untouched.
                if (ret)
                {
                    doc.Save(filePath);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                Loger.Write("Save UpdateInstallLog Error: ", e);
                ret = false;
            }
            return ret;
        }

        internal Boolean SaveToXml(IProductionStoreNode store)
        {
            Boolean state = true;
            lock (SyncRoot)
            {
                foreach (UpdateInstallLog node in this)
                {
                    IProductionStoreNode child = store.CreateChild(PackageNodeName);
                    if (child != null)
                    {
                        node.Save(child);
                    }
                    else
                    {
                        state = false;
                    }
                }
                return state;
            }
        }
    }
}
