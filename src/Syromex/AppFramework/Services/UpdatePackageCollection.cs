/*
 * Holds the update packages of a production and answers selection queries over them. The queries
 * are: the newest package of a module and type, the first package installable on a product
 * version, and the package satisfying a dependency. FindDownloadPackages and FindUpgradePackages
 * walk dependency chains recursively. They fill a caller-owned dictionary keyed by module id,
 * holding one package per module. Every search scans the list in insertion order, so fallbacks and
 * ties depend on that order.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class UpdatePackageCollection : CustomCollection<UpdatePackage, IUpdatePackage>, IUpdatePackageCollection
    {
        #region IUpdatePackageCollection 成员

        public IUpdatePackage this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// The best version vi advances only for packages whose ProductVersionCode is not above the
        /// given code. A candidate is recorded only when it is newer than that best so far.
        /// Example: A (v2, product 9) then B (v3, product 4). With code 5, A is recorded but does
        /// not fit, and B fits, so B is returned. With code 3, neither fits and A, the first
        /// recorded, is returned.
        /// </summary>
        public UpdatePackage FindNewest(String id, String productVersionName, int productVersionCode, UpdatePackageType packageType)
        {
            UpdatePackage newestPackage = null;
            List<UpdatePackage> lstPackages = new List<UpdatePackage>();
            if (!String.IsNullOrEmpty(id))
            {
                VersionInfo vi = new VersionInfo();
                foreach (UpdatePackage package in this)
                {
                    if ((package.Id == id) && (package.PackageType == packageType))
                    {
                        if (package.Version.CompareTo(vi) > 0)
                        {
                            lstPackages.Add(package);
                            if (package.ProductVersionCode <= productVersionCode)
                            {
                                vi = package.Version;
                                newestPackage = package;
                            }
                        }
                    }
                }
                // When no package fits the product code, the first recorded candidate is returned
                // instead of null.
                if (newestPackage == null)
                {
                    if (lstPackages.Count > 0)
                    {
                        newestPackage = lstPackages[0];
                    }
                }
            }
            return newestPackage;
        }

        /// <summary>
        /// Same selection as FindNewest, but the id and requested version are matched through
        /// IsValidDependency, so an empty name with code 0 accepts any version.
        /// </summary>
        public UpdatePackage FindDownloadDependency(String id, int productVersionCode, String packageVersionName, int packageVersionCode, UpdatePackageType packageType)
        {
            UpdatePackage dependencyNewestPackage = null;
            if (!String.IsNullOrEmpty(id))
            {
                List<UpdatePackage> lstPackages = new List<UpdatePackage>();
                VersionInfo vi = new VersionInfo();
                foreach (UpdatePackage package in this)
                {
                    if (package.PackageType == packageType)
                    {
                        if (package.IsValidDependency(id, productVersionCode, packageVersionName, packageVersionCode))
                        {
                            if (package.Version.CompareTo(vi) > 0)
                            {
                                lstPackages.Add(package);
                                if (package.ProductVersionCode <= productVersionCode)
                                {
                                    vi = package.Version;
                                    dependencyNewestPackage = package;
                                }
                            }
                        }
                    }
                }
                if (dependencyNewestPackage == null)
                {
                    if (lstPackages.Count > 0)
                    {
                        dependencyNewestPackage = lstPackages[0];
                    }
                }
            }

            return dependencyNewestPackage;
        }

        /// <summary>
        /// Unlike FindDownloadDependency, there is no fallback. The product code filter sits inside
        /// IsValidUpgradeDependency, so this returns the newest matching package or null.
        /// </summary>
        public UpdatePackage FindUpgradeDependency(String id, int productVersionCode, String packageVersionName, int packageVersionCode, UpdatePackageType packageType)
        {
            UpdatePackage dependencyNewestPackage = null;
            if (!String.IsNullOrEmpty(id))
            {
                VersionInfo vi = new VersionInfo();
                foreach (UpdatePackage package in this)
                {
                    if (package.PackageType == packageType)
                    {
                        if (package.IsValidUpgradeDependency(id, productVersionCode, packageVersionName, packageVersionCode))
                        {
                            if (package.Version.CompareTo(vi) > 0)
                            {
                                vi = package.Version;
                                dependencyNewestPackage = package;
                            }
                        }
                    }
                }
            }

            return dependencyNewestPackage;
        }

        /// <summary>
        /// Returns the first package in list order that CanInstallOnProduct accepts, not the newest
        /// one.
        /// </summary>
        public UpdatePackage FindByProduct(String id, String productVersionName, int productVersionCode, UpdatePackageType packageType)
        {
            if (!String.IsNullOrEmpty(id))
            {
                foreach (UpdatePackage package in this)
                {
                    if ((package.Id == id) && (package.PackageType == packageType) && 
                        package.CanInstallOnProduct(productVersionName, productVersionCode))
                    {
                        return package;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only Component packages are considered. A module already in the dictionary is replaced
        /// only by a strictly newer package. Otherwise the walk stops there, which also ends
        /// dependency cycles once a recorded module is reached again.
        /// </summary>
        public void FindDownloadPackages(int productVersionCode, String packageId, String packageVersionName, int packageVersionCode, Dictionary<String, UpdatePackage> packages)
        {
            UpdatePackage package = FindDownloadDependency(packageId, productVersionCode, packageVersionName, packageVersionCode, UpdatePackageType.Component);
            if (package != null)
            {
                UpdatePackage dependency;
                if (packages.TryGetValue(packageId, out dependency))
                {
                    if (package.CompareVersion(dependency.Version) > 0)
                    {
                        packages[packageId] = package;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    packages.Add(packageId, package);
                }

                // Recurses into the chosen package's own dependencies so the dictionary collects
                // the whole chain.
                foreach (PackageDependency dependencyPackage in package.Dependencies)
                {
                    FindDownloadPackages(productVersionCode, dependencyPackage.Id, dependencyPackage.VersionName, dependencyPackage.VersionCode, packages);
                }
            }
        }

        /// <summary>
        /// Same walk as FindDownloadPackages, but each step picks its package through
        /// FindUpgradeDependency, so packages built for a newer product code are never chosen.
        /// </summary>
        public void FindUpgradePackages(int productVersionCode, String packageId, String packageVersionName, int packageVersionCode, Dictionary<String, UpdatePackage> packages)
        {
            UpdatePackage package = FindUpgradeDependency(packageId, productVersionCode, packageVersionName, packageVersionCode, UpdatePackageType.Component);
            if (package != null)
            {
                UpdatePackage dependency;
                if (packages.TryGetValue(packageId, out dependency))
                {
                    if (package.CompareVersion(dependency.Version) > 0)
                    {
                        packages[packageId] = package;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    packages.Add(packageId, package);
                }

                foreach (PackageDependency dependencyPackage in package.Dependencies)
                {
                    FindUpgradePackages(productVersionCode, dependencyPackage.Id, dependencyPackage.VersionName, dependencyPackage.VersionCode, packages);
                }
            }
        }
        #endregion
    }
}
