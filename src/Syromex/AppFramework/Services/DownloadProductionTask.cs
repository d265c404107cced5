/*
 * Downloads, and optionally installs, the update packages of one production in two stages. An
 * update check is queued on the shared request scheduler and waited on. Its response is then
 * filtered to the production's own full packages, which go to a nested download task. The check
 * response becomes this task's Result. A later Install call reuses the nested task, so it only
 * does work after this task has succeeded.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    internal class DownloadProductionTask : AsyncTask, IDownloadAsyncTask
    {
        private Production production;
        private bool install;
        private UpdateResponse response;
        /// <summary>
        /// Kept after OnWork so Install can install the packages this run already downloaded; stays
        /// null when the update check fails.
        /// </summary>
        ProductionDownloadTask downloadTask;

        public DownloadProductionTask(Production production, bool install, object userState)
            : base(userState)
        {
            this.production = production;
            this.install = install;
        }

        protected override bool OnWork(object workUserState)
        {

            UpdateCheckTask updateCheckTask = new UpdateCheckTask(production, production.LogonMemberId);
            WasRequestTask.Scheduler.Add(updateCheckTask);
            // Blocks until the check finishes; on failure the method returns false without
            // creating a download task.
            bool b = WaitTaskDone(updateCheckTask);
            if (b)
            {
                b = false;
                this.response = updateCheckTask.Response;
                // Keyed by package Id so only one package per Id survives the filter.
                Dictionary<string, UpdatePackage> packages = new Dictionary<string, UpdatePackage>();
                foreach (UpdateProduction p in response.Updates)
                {
                    foreach (UpdatePackage package in p.Packages)
                    {
                        // Only this production's full packages qualify, only while it is not
                        // installed, and only when they can install on its current version.
                        if (package.PackageType == UpdatePackageType.Full && p.Id == production.Id &&
                            !production.IsInstalled &&
                            package.CanInstallOnProduct(production.VersionName, production.VersionCode))
                        {
                            UpdatePackage exists = null;
                            if (packages.TryGetValue(package.Id, out exists))
                            {
                                // A positive comparison replaces the stored package, so among
                                // packages sharing an Id the one comparing highest is kept and
                                // equal or lower ones are dropped.
                                if (package.CompareVersion(exists.VersionName, exists.VersionCode) > 0)
                                    packages[package.Id] = package;
                            }
                            else
                            {
                                packages.Add(package.Id, package);
                            }
                        }
                    }
                }

                List<UpdatePackage> downloadPackages = new List<UpdatePackage>(packages.Values);
                downloadPackages.Reverse();

                this.StepCount = 1; //begin download progress
                downloadTask = new ProductionDownloadTask(production, downloadPackages, install);
                // The overall result is the nested task's result, and an empty package list makes
                // that task fail.
                return ExecuteTask(downloadTask);
            }
            else return b;
        }

        public IAsyncTask Install(object userState)
        {
            // Only meaningful when downloading without installing; if install was requested the
            // download task already installed, so a dummy task reporting false is returned, as it
            // is before success.
            if (!install && base.IsSuccessCompleted && downloadTask != null)
            {
                return downloadTask.Install(userState);
            }
            else
            {
                return new DummyAsyncTask(false, userState);
            }
        }



        public override object Result
        {
            // Returns the update-check response, which is null until the check has succeeded.
            get { return this.response; }
        }
    }
}
