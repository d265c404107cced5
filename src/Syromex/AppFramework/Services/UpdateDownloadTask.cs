using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Downloads the packages of an update response (its DownloadPackages when the check chose
    /// them, else every package of the production's update; with autoDownloadOnly only those
    /// marked for automatic download). A download that is not installed right away is saved as
    /// the production's ready update. Installing kills the production and runs UpdateInstallTask;
    /// WAF, which cannot replace itself, hands the packages to the outer installer.
    /// </summary>
    internal class UpdateDownloadTask : AsyncTask, IDownloadAsyncTask
    {
        private UpdateResponse response;
        private bool autoInstall;
        private bool autoDownloadOnly;

        public UpdateDownloadTask(UpdateResponse response, bool autoInstall, bool autoDownloadOnly, object userState)
            : base(userState)
        {
            this.response = response;
            this.autoInstall = autoInstall;
            this.autoDownloadOnly = autoDownloadOnly;
        }

        protected override bool OnWork(object workUserState)
        {
            List<UpdatePackage> packages = new List<UpdatePackage>();
            if (response.DownloadPackages != null)
            {
                packages.AddRange(response.DownloadPackages);
            }
            else
            {
                foreach (UpdateProduction update in response.Updates)
                {
                    if (update.Id != response.Production.Id)
                        continue;
                    foreach (UpdatePackage package in update.Packages)
                        packages.Add(package);
                }
            }
            if (autoDownloadOnly)
            {
                packages.RemoveAll(delegate(UpdatePackage p) { return !p.AutoDownload; });
            }
            if (packages.Count == 0)
                return false;

            this.StepCount = 1; //begin download progress
            PackagesDownloadTask downloadTask = new PackagesDownloadTask(response.Production, response, packages, false);
            if (!ExecuteTask(downloadTask))
                return false;

            if (autoInstall)
            {
                return ExecuteTask(GetInstallTask(null));
            }
            response.Production.SaveReadyUpdate(response);
            return true;
        }

        public AsyncTask GetInstallTask(object userState)
        {
            if (response.Production.IsWAF)
                return new OuterPackageInstallTask(response, userState);
            return new UpdateInstallTask(response, userState);
        }

        /// <summary>
        /// Only after a successful download; the install runs on PackageInstallTask.Scheduler.
        /// </summary>
        public IAsyncTask Install(object userState)
        {
            if (!autoInstall && base.IsSuccessCompleted)
            {
                AsyncTask task = GetInstallTask(userState);
                PackageInstallTask.Scheduler.Add(task);
                return task;
            }
            return new DummyAsyncTask(false, userState);
        }

        public override object Result
        {
            get { return response; }
        }
    }
}
