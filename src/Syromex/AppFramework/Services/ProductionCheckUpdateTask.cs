using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Checks a production for updates (app.info.upgrade) and keeps what applies to it: the
    /// newest full, increment or patch package that installs on its version, with the component
    /// upgrades it needs, and newer versions of the components it has installed. The result is
    /// an UpdateResponse of those packages; CheckUpdated is raised when there is one.
    /// AutoReady answers with the ready update on disk when there is one; Auto also downloads
    /// the packages marked for automatic download, ready to install.
    /// </summary>
    internal class ProductionCheckUpdateTask : AsyncTask
    {
        private Production production;
        private CheckUpdateRange range;
        private UpdateResponse response;

        public ProductionCheckUpdateTask(Production production, CheckUpdateRange range, object userState)
            : base(userState)
        {
            this.production = production;
            this.range = range;
        }

        protected override bool OnWork(object workUserState)
        {
            if (range == CheckUpdateRange.AutoReady && production.HasUpdateReady)
            {
                response = production.LoadReadyUpdate();
                return response != null;
            }

            UpdateCheckTask checkTask = new UpdateCheckTask(production, production.LogonMemberId);
            if (!ExecuteTask(checkTask))
                return false;
            UpdateResponse full = checkTask.Response;

            int productVersionCode = production.VersionCode;
            Dictionary<string, UpdatePackage> packages = new Dictionary<string, UpdatePackage>();
            List<IUpdateVersion> versions = new List<IUpdateVersion>();
            foreach (UpdateProduction update in full.Updates)
            {
                if (!string.Equals(update.Id, production.Id, StringComparison.OrdinalIgnoreCase))
                    continue;

                UpdatePackage best = null;
                foreach (UpdatePackage package in update.Packages)
                {
                    if (package.PackageType != UpdatePackageType.Component &&
                        package.CanInstallOnProduct(production.VersionName, productVersionCode) &&
                        (best == null || package.CompareVersion(best.Version) > 0))
                        best = package;
                }
                if (best != null)
                {
                    packages[best.Id] = best;
                    best.FindDependencyPackages(productVersionCode, packages);
                }

                foreach (ProductionPackage installed in production.Packages)
                {
                    if (installed.IsInstalled)
                        update.Packages.FindUpgradePackages(productVersionCode, installed.Id, string.Empty, 0, packages);
                }

                foreach (IUpdateVersion version in update.Versions)
                {
                    if (version.VersionCode > productVersionCode)
                        versions.Add(version);
                }
            }

            List<UpdatePackage> updatePackages = new List<UpdatePackage>();
            List<UpdatePackage> downloadPackages = new List<UpdatePackage>();
            foreach (UpdatePackage package in packages.Values)
            {
                if (!production.CanInstallUpdatePackage(package, production.InstallPath) || production.IsPackageInstalled(package))
                    continue;
                updatePackages.Add(package);
                if (!production.IsUpdateInstalled(package))
                    downloadPackages.Add(package);
            }

            response = new UpdateResponse(full, updatePackages, downloadPackages, versions);
            if (updatePackages.Count > 0)
            {
                production.OnCheckUpdated(EventArgs.Empty);
                if (range == CheckUpdateRange.Auto)
                {
                    ExecuteTask(response.GetDownloadTask(false, true, null));
                }
            }
            return true;
        }

        public override object Result
        {
            get { return response; }
        }
    }
}
