/*
 * Represents one downloadable update package for a module, built either from a JSON node sent by
 * the update service or from a setup file already on disk. Save writes it back under the same keys
 * the JSON constructor reads, so a saved node can be loaded again. The JSON constructor takes
 * default SKU and host from the owning UpdateProduction's owner. It reads dependencies from the
 * module of the owner's matching version when there is one, otherwise from the node's own list.
 * CanInstallOnProduct and the dependency checks decide which packages fit a product version; the
 * package collection calls them while searching.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Modules;

namespace Syromex.AppFramework.Services
{
    internal class UpdatePackage : IUpdatePackage
    {
        /// <summary>
        /// Owning production: supplies the default SKU and host through its Owner, the version
        /// lookup by versionId, and the package collection that FindDependencyPackages searches.
        /// </summary>
        private UpdateProduction owner;
        private string id;
        private string versionId;
        private string name;
        /// <summary>
        /// The package's own version name and code; CompareVersion compares against it, and every
        /// selection in the package collection relies on that comparison.
        /// </summary>
        private VersionInfo versionInfo;
        private PackageDependencyCollection dependencies = new PackageDependencyCollection();
        /// <summary>
        /// Product version code an Increment, Component or Patch package applies on;
        /// CanInstallOnProduct requires it to be positive and equal to the product's code.
        /// </summary>
        private int useVersionCode;
        private string whatsnew;
        private string sourceUrl;
        private UpdatePackageType packageType;
        private DateTime releaseDate;
        private long size;
        private bool isUpgrade;
        private bool autoDownload;
        private bool autoUpgrade;
        private string ext;
        private string md5;
        private string sku;
        private string localFileName;
        private string whatsnewHtml;
        /// <summary>
        /// Version code of the product this package belongs to. It is read from
        /// current_version_code and replaced by the owner's version when versionId resolves; the
        /// collection searches prefer packages whose value is not above the caller's code.
        /// </summary>
        private int productVersionCode;

        public UpdatePackage(UpdateProduction owner, JObject node)
        {
            this.owner = owner;
            name = String.Empty;
            id = node.Value<string>("module_id");
            versionId = node.Value<string>("version_id");
            versionInfo.Code = node.Value<int>("version_code");
            versionInfo.Name = node.Value<string>("version_name");
            useVersionCode = node.Value<int>("use_version_code");
            // Any nonzero number reads as true; Save writes these three flags back as JSON
            // booleans.
            isUpgrade = node.Value<int>("is_upgrade") != 0;
            autoDownload = node.Value<int>("auto_download") != 0;
            autoUpgrade = node.Value<int>("auto_upgrade") != 0;
            size = node.Value<long>("size");
            string strDate = node.Value<string>("release");
            releaseDate = DateTimeUtils.DateTimeFromString(strDate, OnlineDateTime.Now);
            ext = node.Value<string>("ext");
            // Literal backslash-n sequences in the service text become real line breaks. Save
            // writes the converted text, so the escapes are not restored there.
            whatsnew = node.Value<string>("whatsnew").Replace("\\n", Environment.NewLine);
            whatsnewHtml = node.Value<string>("whatsnew_html");
            md5 = node.Value<string>("md5");
            sku = node.Value<string>("sku");
            // The SKU must be settled before the fallback URL below is built, because it is part
            // of the file name.
            if ((String.IsNullOrEmpty(sku)))
            {
                sku = owner.Owner.Sku;
            }
            string strType = node.Value<string>("type");
            // A type string not listed here leaves packageType at its default value.
            switch (strType)
            {
                case "full": packageType = UpdatePackageType.Full; break;
                case "increment": packageType = UpdatePackageType.Increment; break;
                case "patch": packageType = UpdatePackageType.Patch; break;
                case "com": packageType = UpdatePackageType.Component; break;
            }
            // The site is used only to build the fallback URL when the node has no source_url.
            string strSite = node.Value<string>("site");
            if ((String.IsNullOrEmpty(strSite)))
            {
                strSite = owner.Owner.DefaultHost;
            }
            sourceUrl = node.Value<string>("source_url");
            if ((String.IsNullOrEmpty(sourceUrl)))
            {
                sourceUrl = String.Format("http://{0}/{1}/{2}_{3}_{4}.{5}", strSite, owner.Id, id, sku, VersionCode, ext);
            }
            localFileName = node.Value<string>("local_path");

            productVersionCode = node.Value<int>("current_version_code");
            // A resolved version overrides productVersionCode and supplies the dependencies from
            // its module. The return skips the node's dependency list, so the two sources are
            // never merged.
            UpdateVersion version = owner.GetVersion(versionId);
            if (version != null)
            {
                productVersionCode = version.VersionCode;
                ToolModule module = version.Modules.Find(id);
                if (module != null)
                {
                    foreach (IModuleDependency dependency in module.Dependencies)
                    {
                        dependencies.Add(new PackageDependency(dependency.Id, dependency.VersionName, dependency.VersionCode));
                    }

                    return;
                }

            }

            // A node without a dependencies array leaves the collection empty.
            JArray deps = node.Value<JArray>("dependencies");
            if (deps != null)
            {
                foreach (JToken dep in deps)
                {
                    dependencies.Add(new PackageDependency(dep.Value<string>("module_id"), dep.Value<string>("version_name"), dep.Value<int>("version_code")));
                }
            }
        }

        /// <summary>
        /// Builds a Full package from a local setup file. Id, versionId, sourceUrl, MD5, SKU and
        /// dependencies stay unset. Size and release date come from the file, and FileInfo.Length
        /// throws if the file does not exist. The extension loses its dot, so "setup.exe" gives
        /// "exe".
        /// </summary>
        public UpdatePackage(UpdateProduction owner, String setupFilePath, String versionName, int versionCode)
        {
            this.owner = owner;
            name = String.Empty;
            packageType = UpdatePackageType.Full;
            versionInfo.Code = versionCode;
            versionInfo.Name = versionName;
            whatsnew = String.Empty;
            System.IO.FileInfo fi = new System.IO.FileInfo(setupFilePath);
            localFileName = setupFilePath;
            size = fi.Length;
            releaseDate = fi.CreationTime;
            ext = fi.Extension.TrimStart(new char[] { '.' });
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}, {3}, {4}", id, versionInfo.Name, versionInfo.Code, useVersionCode, productVersionCode);
        }

        /// <summary>
        /// Writes every field under the keys the JSON constructor reads. The release date goes
        /// through DateTimeUtils.ToWasString, and a package type outside the switch is written as
        /// an empty string.
        /// </summary>
        public void Save(JObject node)
        {
            node["module_id"] = id;
            node["version_id"] = versionId;
            node["version_code"] = versionInfo.Code;
            node["version_name"] = versionInfo.Name;
            node["use_version_code"] = useVersionCode;
            node["current_version_code"] = productVersionCode;
            node["is_upgrade"] = isUpgrade;
            node["auto_download"] = autoDownload;
            node["auto_upgrade"] = autoUpgrade;
            node["size"] = size;
            node["release"] = DateTimeUtils.ToWasString(releaseDate);
            node["ext"] = ext;
            node["whatsnew"] = whatsnew;
            node["md5"] = md5;
            node["sku"] = sku;
            String strType = String.Empty;
            switch (packageType)
            {
                case UpdatePackageType.Full: strType = "full"; break;
                case UpdatePackageType.Increment: strType = "increment"; break;
                case UpdatePackageType.Patch: strType = "patch"; break;
                case UpdatePackageType.Component: strType = "com"; break;
            }
            node["type"] = strType;
            if (!String.IsNullOrEmpty(sourceUrl))
            {
                node["source_url"] = sourceUrl;
                Uri uri = new Uri(sourceUrl);
                node["site"] = uri.Host;
            }
            node["local_path"] = localFileName;
            node["whatsnew_html"] = whatsnewHtml;

            // The dependencies key is always written, as an empty array when there are none.
            JArray deps = new JArray();
            foreach (PackageDependency dependency in dependencies)
            {
                JObject objectD = new JObject();
                objectD["module_id"] = dependency.Id;
                objectD["version_name"] = dependency.VersionName;
                objectD["version_code"] = dependency.VersionCode;
                deps.Add(objectD);
            }
            node["dependencies"] = deps;
        }

        /// <summary>
        /// A positive result means this package is newer than the given version, zero equal,
        /// negative older.
        /// </summary>
        public int CompareVersion(String otherVersion, int otherVersionCode)
        {
            return versionInfo.CompareTo(new VersionInfo(otherVersion, otherVersionCode));
        }

        public int CompareVersion(VersionInfo otherVersionInfo)
        {
            return versionInfo.CompareTo(otherVersionInfo);
        }

        /// <summary>
        /// The module id must match. An empty version name together with code 0 accepts any version
        /// of that module; otherwise only an equal version passes.
        /// </summary>
        public bool IsValidDependency(String id, int productVersionCode, String otherVersion, int otherVersionCode)
        {
            if (this.id == id)
            {
                if (String.IsNullOrEmpty(otherVersion) && (otherVersionCode == 0))
                {
                    return true;
                }
                return (CompareVersion(otherVersion, otherVersionCode) == 0);
            }
            return false;
        }

        /// <summary>
        /// Like IsValidDependency, but this package's product version code must also be at least
        /// the given one. Example: a package with productVersionCode 5 passes for 4 and 5, and
        /// fails for 6.
        /// </summary>
        public bool IsValidUpgradeDependency(String id, int productVersionCode, String otherVersion, int otherVersionCode)
        {
            if ((this.id == id) && (this.productVersionCode >= productVersionCode))
            {
                if (String.IsNullOrEmpty(otherVersion) && (otherVersionCode == 0))
                {
                    return true;
                }
                return (CompareVersion(otherVersion, otherVersionCode) == 0);
            }
            return false;
        }

        /// <summary>
        /// Full needs only a newer version than the product. Increment also needs useVersionCode
        /// equal to the product code, with both positive. Component and Patch need only that code
        /// match. Example: useVersionCode 7 fits product code 7, but never product code 0. Any
        /// other type throws ArgumentException.
        /// </summary>
        public bool CanInstallOnProduct(String productVersionName, int productionVersionCode)
        {
            switch (packageType)
            {
                case UpdatePackageType.Full:
                    return CompareVersion(productVersionName, productionVersionCode) > 0;
                case UpdatePackageType.Increment:
                case UpdatePackageType.Component:
                    if ((productionVersionCode > 0) && (useVersionCode > 0))
                    {
                        if (useVersionCode.CompareTo(productionVersionCode) == 0)
                        {
                            if (packageType == UpdatePackageType.Component)
                            {
                                return true;
                            }
                            else
                            {
                                return CompareVersion(productVersionName, productionVersionCode) > 0;
                            }
                        }
                        return false;
                    }
                    return false;
                case UpdatePackageType.Patch:
                    return ((productionVersionCode > 0) && (useVersionCode > 0) && (useVersionCode.CompareTo(productionVersionCode) == 0));
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Adds to the dictionary, keyed by module id, the upgrade packages for each declared
        /// dependency. The owner's collection does the recursion and keeps the newest package per
        /// module.
        /// </summary>
        public void FindDependencyPackages(int productVersionCode, Dictionary<String, UpdatePackage> packages)
        {
            foreach (PackageDependency package in Dependencies)
            {
                owner.Packages.FindUpgradePackages(productVersionCode, package.Id, package.VersionName, package.VersionCode, packages);
            }
        }

        public void DeleteLocalFile()
        {
            FileUtils.SafeDeleteFile(localFileName);
        }

        /// <summary>
        /// Checks the module in the owner's version for this exact version first. Then it falls
        /// back to the product-level package with the same id.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                bool bInstalled = false;

                UpdateVersion version = null;
                if (!(String.IsNullOrEmpty(versionId)))
                {
                    version = owner.GetVersion(versionId);
                }
                if (version != null)
                {
                    ToolModule module = version.Modules.Find(id);
                    if (module != null)
                    {
                        bInstalled = module.IsInstalledVersion(VersionName, VersionCode, false);
                    }
                }

                if (!bInstalled)
                {
                    ProductionPackage package = (ProductionPackage)owner.Owner.Production.Packages.Get(id, String.Empty);
                    if (package != null)
                    {
                        // HasVersion on the product package counts as installed whatever version
                        // this package has.
                        bInstalled = package.IsInstalledVersion(VersionName, VersionCode) || package.HasVersion;
                    }
                }

                return bInstalled;
            }
        }

        #region IUpdatePackage Member

        public UpdateProduction Owner
        {
            get { return owner; }
        }

        public string Id
        {
            get { return id; }
        }

        public string VersionId
        {
            get { return versionId; }
        }

        public string Name
        {
            get { return name; }
        }

        public string VersionName
        {
            get { return versionInfo.Name; }
        }

        public int VersionCode
        {
            get { return versionInfo.Code; }
        }

        public int UseVersionCode
        {
            get { return useVersionCode; }
        }

        public DateTime ReleaseDate
        {
            get { return releaseDate; }
        }

        public long Size
        {
            get { return size; }
        }

        public bool IsUpgrade
        {
            get { return isUpgrade; }
        }

        public bool AutoDownload
        {
            get { return autoDownload; }
        }

        public bool AutoUpgrade
        {
            get { return autoUpgrade; }
        }

        public string WhatsNew
        {
            get { return whatsnew; }
        }

        public VersionInfo Version
        {
            get { return versionInfo; }
        }

        public UpdatePackageType PackageType
        {
            get { return packageType; }
        }

        public string SourceUrl
        {
            get { return sourceUrl; }
        }

        public string MD5
        {
            get { return md5; }
        }

        /// <summary>
        /// Settable so the path can change after a download; DeleteLocalFile and Save both use the
        /// current value.
        /// </summary>
        public string LocalFileName
        {
            get { return localFileName; }
            set { localFileName = value; }
        }

        public IPackageDependencyCollection Dependencies
        {
            get { return dependencies; }
        }

        public string WhatsNewHtml
        {
            get { return whatsnewHtml; }
        }

        public int ProductVersionCode
        {
            get { return productVersionCode; }
        }
        #endregion
    }
}
