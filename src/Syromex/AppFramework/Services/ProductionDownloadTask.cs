/*
 * Downloads a fixed list of update packages in order and installs them, either right after
 * downloading or later through Install. Progress steps are reserved up front: one per package for
 * downloading, and one more per package for installing. Both install paths share DoInstall, and
 * differ only in whether those install steps were already counted.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
namespace Syromex.AppFramework.Services
{
    internal class ProductionDownloadTask : AsyncTask
    {
        private Production production;
        List<UpdatePackage> packages;
        bool install;

        public ProductionDownloadTask(Production production, List<UpdatePackage> packages, bool install)
        {
            this.production = production;
            this.packages = packages;
            this.install = install;
        }

        protected override bool OnWork(object workUserState)
        {


            IncStepCount(packages.Count); //Download Progress
            if (install)
            {
                IncStepCount(packages.Count); //Install progress
            }

            // An empty list yields false, so a run with nothing to download fails.
            bool b = packages.Count > 0;
            foreach (UpdatePackage package in packages)
            {
                UpdatePackageDownloadTask downloadTask = new UpdatePackageDownloadTask(package);
                b &= ExecuteTask(downloadTask);

                // A failed download stops the loop, but a canceled one does not: the loop
                // continues and counts the step, though b, once false, stays false and blocks
                // installing.
                if (downloadTask.TaskStep != DownloadTaskStep.Canceled && !b)
                {
                    //Download failure
                    break;
                }
                else
                {
                    IncStep();
                }

            }

            if (install)
            {
                if (b)
                {
                    // Passes true because the install steps were already added above.
                    return DoInstall(this, true, null);
                }
            }

            return b;
        }

        public IAsyncTask Install(object userState)
        {
            if (!install && base.IsSuccessCompleted)
            {
                // The install runs as its own task, so its progress and result are separate from
                // this download task.
                AsyncTask task = new AsyncTask(DoInstall, userState);
                task.Start();
                return task;
            }
            else
            {
                return new DummyAsyncTask(false, userState);
            }
        }

        private bool DoInstall(AsyncTask task, object userState)
        {
            return DoInstall(task, false, userState);
        }

        private bool DoInstall(AsyncTask task, bool autoInstall, object userState)
        {
            bool b = true;
            if (!autoInstall)
            {
                // Only the later, separate install adds steps here; the automatic install counted
                // them in OnWork.
                task.IncStepCount(packages.Count); //Install progress
            }
            foreach (UpdatePackage package in packages)
            {
                PackageInstallTask installTask = new PackageInstallTask(production, package);

                b &= task.ExecuteTask(installTask);
                task.IncStep();

                // On failure the loop stops before the package's local file is deleted or the
                // production is notified, so only successfully installed packages are reported.
                if (!b)
                {
                    break;
                }
                else
                {
                    package.DeleteLocalFile();
                }
                production.OnPackageInstalled(package, installTask.InstallPath);
            }

            return b;

        }
    }
}
