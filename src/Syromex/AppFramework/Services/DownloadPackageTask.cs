/*
 * Downloads, and optionally installs, the component packages that one ProductionPackage needs.
 * OnWork queues an UpdateCheckTask on the WAS request scheduler and waits for it.
 * GetComponentPackages then fills a dictionary of candidate update packages from that response.
 * Only not-yet-installed components are kept, in reverse order, and they are handed to a
 * PackagesDownloadTask on its own scheduler. When install was not requested up front, Install
 * later delegates to that inner task. Result exposes the update response.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
namespace Syromex.AppFramework.Services
{
    internal class DownloadPackageTask : AsyncTask, IDownloadAsyncTask
    {

        private ProductionPackage package;
        private bool install;
        /// <summary>
        /// Set only after the update check succeeds. GetComponentPackages reads it, so that method
        /// may only run after this assignment.
        /// </summary>
        private UpdateResponse response;
        /// <summary>
        /// Stays null until OnWork reaches the download stage; Install checks for that.
        /// </summary>
        PackagesDownloadTask downloadTask;

        public DownloadPackageTask(ProductionPackage package, bool install, object userState)
            : base(userState)
        {
            this.package = package;
            this.install = install;
        }

        protected override bool OnWork(object workUserState)
        {

            UpdateCheckTask updateCheckTask = new UpdateCheckTask(package.Owner, package.Owner.LogonMemberId);
            WasRequestTask.Scheduler.Add(updateCheckTask);
            // If the update check fails, OnWork returns false and nothing is downloaded.
            if (WaitTaskDone(updateCheckTask))
            {
                response = updateCheckTask.Response;

                //find updatePackage
                List<UpdatePackage> downloadPackages = new List<UpdatePackage>();
                Dictionary<string, UpdatePackage> packages = new Dictionary<string, UpdatePackage>();
                // The collector may add packages of any type. The loop below keeps only components
                // that the owner production does not already have installed.
                GetComponentPackages(package, packages);

                foreach (UpdatePackage item in packages.Values)
                {
                    if (item.PackageType == UpdatePackageType.Component && !package.Owner.IsPackageInstalled(item))
                    {
                        downloadPackages.Add(item);
                    }
                }
                
                // Downloads and installs run in the reverse of the order in which the packages
                // were collected.
                downloadPackages.Reverse();

                this.StepCount = 1; //begin download progress
                // Uses the default needCheckInstalled of true, so the inner task checks installed
                // state again and later may raise the production's version.
                downloadTask = new PackagesDownloadTask(package.Owner, response, downloadPackages, install);
                PackagesDownloadTask.Scheduler.Add(downloadTask);
                // OnWork's outcome is the inner download task's outcome.
                return ExecuteTask(downloadTask);
            }
            return false;
        }

        /// <summary>
        /// Only updates whose id matches the owner production are searched, and nothing is added
        /// when the production id or package id is null or empty. For a new component package, the
        /// newest matching component is collected together with its download chain. If none exists,
        /// or the package is reference-only, the dependencies are collected instead. For other
        /// packages, the component found by product is collected, if any.
        /// </summary>
        public void GetComponentPackages(ProductionPackage package, Dictionary<string, UpdatePackage> packages)
        {
            string prodId = package.Owner.Id;
            string prodVersionName = package.Owner.VersionName;
            int prodVersionCode = package.Owner.VersionCode;
            string packageId = package.Id;

            if (!string.IsNullOrEmpty(prodId) && !string.IsNullOrEmpty(packageId))
            {
                foreach (UpdateProduction production in response.Updates)
                {
                    if (production.Id == prodId)
                    {
                        if (package.IsNewComponentPackage)
                        {
                            UpdatePackage updatePackage = production.Packages.FindNewest(packageId, prodVersionName, prodVersionCode, UpdatePackageType.Component);
                            if (updatePackage != null && !package.IsReferenceOnly())
                            {
                                production.Packages.FindDownloadPackages(prodVersionCode, updatePackage.Id, updatePackage.VersionName, updatePackage.VersionCode, packages);
                            }
                            else
                            {
                                // With no matching update package, the local package's own
                                // dependency list is used.
                                IPackageDependencyCollection deps = updatePackage != null ? updatePackage.Dependencies : package.Dependencies;
                                foreach (IPackageDependency dep in deps)
                                {
                                    production.Packages.FindDownloadPackages(prodVersionCode, dep.Id, dep.VersionName, dep.VersionCode, packages);
                                }
                            }
                        }
                        else
                        {

                            UpdatePackage up = production.Packages.FindByProduct(packageId, prodVersionName,prodVersionCode, UpdatePackageType.Component);
                            if (up != null)
                                production.Packages.FindDownloadPackages(prodVersionCode, up.Id, up.VersionName, up.VersionCode, packages);
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Delegates only when this task did not auto-install, finished successfully and reached
        /// the download stage. Otherwise it returns a DummyAsyncTask built with false.
        /// </summary>
        public IAsyncTask Install(object userState)
        {
            if (!install && base.IsSuccessCompleted && downloadTask != null)
            {
                return downloadTask.Install(userState);
            }
            else
            {
                return new DummyAsyncTask(false, userState);
            }
        }

        /// <summary>
        /// Null until the update check has succeeded.
        /// </summary>
        public override object Result
        {
            get { return this.response; }
        }



    }
}
