/*
 * Downloads a given list of update packages one at a time, then installs them in order: at once
 * when autoInstall is set, or later through Install. With needCheckInstalled, installed components
 * are dropped before downloading, each install is gated by CanInstallUpdatePackage, and after a
 * fully successful install the production's recorded version is raised from the update response.
 * Downloads run inside this task. Installs run in a separate AsyncTask queued on
 * PackageInstallTask.Scheduler, while this task holds off cancellation.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using System.Diagnostics;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 指定了下载包的下载和安装(如果需要)的管理操作
    /// </summary>
    internal class PackagesDownloadTask : AsyncTask
    {
        private IProduction production;
        private UpdateResponse response;
        /// <summary>
        /// The caller's list itself; OnWork removes installed entries from it.
        /// </summary>
        private List<UpdatePackage> packages;
        private bool autoInstall;
        /// <summary>
        /// Defaults to true. DownloadPackagesTask passes false to skip the installed checks and the
        /// version update.
        /// </summary>
        private bool needCheckInstalled;
        public PackagesDownloadTask(IProduction production, UpdateResponse response, List<UpdatePackage> packages, bool install, bool needCheckInstalled = true)
        {
            this.production = production;
            this.response = response;
            this.packages = packages;
            this.autoInstall = install;
            this.needCheckInstalled = needCheckInstalled;
        }
        /// <summary>
        /// Shared by every instance and constructed with 1.
        /// </summary>
        public static AsyncTaskParallelScheduler Scheduler = new AsyncTaskParallelScheduler(1);
        protected override bool OnWork(object workUserState)
        {

            bool b = true;
            //判断是否已经安装
            var listSame = packages.ToArray();
            if (needCheckInstalled)
            {
                foreach (var item in listSame)
                {
                    if (item.PackageType == UpdatePackageType.Component && production.IsPackageInstalled(item))
                    {
                        packages.Remove(item);
                    }
                }
            }

            // One progress step per package for download, and one more per package when
            // installing. For example, 3 packages with autoInstall give 6 steps.
            IncStepCount(packages.Count); //Download Progress
            if (autoInstall)
            {
                IncStepCount(packages.Count); //Install progress
            }

            foreach (UpdatePackage package in packages)
            {
                var version = Syromex.AppFramework.Common.DateTimeUtils.ToEpoch(OnlineDateTime.UtcNow);
                UpdatePackageDownloadTask downloadTask = new UpdatePackageDownloadTask(package);

                // b only accumulates: once any download fails, it stays false.
                b &= ExecuteTask(downloadTask);

                // A canceled download still counts a step and the loop goes on. Because b is
                // already false, the next non-canceled package also ends the loop.
                if (downloadTask.TaskStep != DownloadTaskStep.Canceled && !b)
                {
                    //Download failure
                    Trace.WriteLine(package.Id, "PackagesDownloadTask.OnWork.Download Fail");
                    break;
                }
                else
                {
                    IncStep();
                }

            }

            if (autoInstall)
            {
                // Installs only when every download succeeded and at least one package remains. An
                // empty list returns true with nothing installed.
                if (b && packages.Count > 0)
                {
                    var task = this.GetInstallTask(null);
                    b &= ExecuteTask(task);
                }

            }

            return b;
        }

        /// <summary>
        /// Only a task that did not auto-install and completed successfully hands out its install
        /// task; otherwise it returns a DummyAsyncTask built with false.
        /// </summary>
        public IAsyncTask Install(object userState)
        {
            if (!autoInstall && base.IsSuccessCompleted)
            {
                return this.GetInstallTask(userState);
            }
            else
            {
                return new DummyAsyncTask(false, userState);
            }
        }


        /// <summary>
        /// Builds an AsyncTask that runs OnInstallWorker and queues it on the install scheduler.
        /// OnWork runs it inline, while Install returns it to the caller.
        /// </summary>
        AsyncTask GetInstallTask(object userState)
        {
            AsyncTask task = new AsyncTask(OnInstallWorker, userState);
            PackageInstallTask.Scheduler.Add(task);
            return task;
        }

        /// <summary>
        /// Cancellation of this download task is held off for the whole install, and the finally
        /// block releases it even if an install throws.
        /// </summary>
        bool OnInstallWorker(AsyncTask task, object userState)
        {
            BeginPreventCancel();
            try
            {
                return InstallPackages(task);
            }
            finally
            {
                EndPreventCancel(false);
            }

        }

        /// <summary>
        /// Installs the packages in list order and stops at the first failure. productVersionCode
        /// ends as the highest ProductVersionCode over all packages, including skipped ones.
        /// Packages that CanInstallUpdatePackage refuses are skipped without a progress step. Each
        /// successful install deletes the downloaded file and is reported to the production with
        /// its install path.
        /// </summary>
        bool InstallPackages(AsyncTask task)
        {
            bool b = true;
            int productVersionCode = 0;

            foreach (UpdatePackage package in packages)
            {
                if (package.ProductVersionCode > productVersionCode)
                {
                    productVersionCode = package.ProductVersionCode;
                }
                PackageInstallTask installTask = new PackageInstallTask(production, package);
                if (!needCheckInstalled || production.CanInstallUpdatePackage(package, installTask.InstallPath))
                {
                    var version = Syromex.AppFramework.Common.DateTimeUtils.ToEpoch(OnlineDateTime.UtcNow);

                    b &= ExecuteTask(installTask);
                    IncStep();

                    // Leaving here skips deleting the downloaded file and the installed notice for
                    // the failed package.
                    if (!b)
                    {
                        break;
                    }

                    package.DeleteLocalFile();
                    production.OnUpdateInstalled(package, installTask.InstallPath);
                }

            }


            // The production's version is raised only when every attempted install succeeded and
            // the installed checks were on.
            if (b && needCheckInstalled)
            {

                //安装完成之后 暂不操作更新  会导致 通过suggestion无法获取到正确的信息
                if (packages.Count == 1 && packages[0].Id == "com.syromex.waf.updater")
                {
                    return b;
                }

                // For example, packages with ProductVersionCode 5 and 7 look up version 7 of this
                // production. When that version is missing, the response's highest version is used
                // instead.
                UpdateVersion version = response.GetVersion(production.Id, productVersionCode);
                if (version == null)
                {
                    version = response.HighestVersion(production.Id);
                }

                // Only raises the recorded version, never lowers it.
                if (version != null && production.CompareVersion(version.VersionName, version.VersionCode) < 0)
                {
                    //return result and update production
                    production.UpdateInstallVersion(version.VersionName, version.VersionCode);
                }
            }

            return b;
        }
    }
}
