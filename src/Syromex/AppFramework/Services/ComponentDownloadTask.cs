/*
 * Walks every production update in the response, runs the WAF updater package as a nested task in
 * place, and gathers the remaining component packages into one batch. That batch is queued on the
 * package download scheduler and awaited. The task succeeds only when the updater task and the
 * batch both succeed.
 */
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Downloads and installs the component packages of an update response. The WAF updater
    /// component goes through wafUpdaterPackageTask; the others are installed into the
    /// production at once, without stopping it.
    /// </summary>
    internal class ComponentDownloadTask : AsyncTask
    {
        private UpdateResponse response;

        public ComponentDownloadTask(UpdateResponse response, object userState)
            : base(userState)
        {
            this.response = response;
        }

        protected override bool OnWork(object workUserState)
        {
            // Results are combined with &=, so one failure makes the task fail while the remaining
            // packages are still handled.
            bool b = true;
            List<UpdatePackage> packages = new List<UpdatePackage>();
            foreach (UpdateProduction update in response.Updates)
            {
                foreach (UpdatePackage package in update.Packages)
                {
                    if (package.PackageType != UpdatePackageType.Component)
                        continue;
                    if (package.Id == ProductionManager.WAFUpdateId)
                        b &= ExecuteTask(new wafUpdaterPackageTask(response, package, null));
                    else
                        packages.Add(package);
                }
            }
            // With no other component the batch is never scheduled, so an updater-only response
            // reports just the updater's result.
            if (packages.Count > 0)
            {
                PackagesDownloadTask downloadTask = new PackagesDownloadTask(response.Production, response, packages, true);
                PackagesDownloadTask.Scheduler.Add(downloadTask);
                b &= WaitTaskDone(downloadTask);
            }
            return b;
        }

        public override object Result
        {
            get { return response; }
        }
    }
}
