/*
 * Downloads, and optionally installs, a given list of component packages of one production,
 * addressed by package id. After an UpdateCheckTask on the WAS scheduler succeeds, it picks the
 * newest component compatible with the production's version for each id. It fails when none are
 * found and logs both lists when only some are found. The found packages go to a
 * PackagesDownloadTask with its installed-state checks turned off. Install and Result work as in
 * the other download tasks.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using System.Diagnostics;
using Syromex.AppFramework.Tasks;
namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 指定packageId列表，获取其下载包，然后执行下载和安装，例如wps的格式转换组件
    /// </summary>
    internal class DownloadPackagesTask : AsyncTask, IDownloadAsyncTask
    {
        private string[] packageIds;
        private bool install;
        private UpdateResponse response;
        Production production;
        PackagesDownloadTask downloadTask;

        public DownloadPackagesTask(Production production, string[] packageIds, bool install, object userState)
            : base(userState)
        {
            this.production = production;
            this.packageIds = packageIds;
            this.install = install;
        }

        protected override bool OnWork(object workUserState)
        {

            UpdateCheckTask updateCheckTask = new UpdateCheckTask(production, production.LogonMemberId);
            WasRequestTask.Scheduler.Add(updateCheckTask);
            if (WaitTaskDone(updateCheckTask))
            {
                response = updateCheckTask.Response;
                List<UpdatePackage> downloadPackages = new List<UpdatePackage>();
                string productionVersionName = production.VersionName;
                int productionVersionCode = production.VersionCode;

                // Only updates whose id matches this production are searched.
                foreach (UpdateProduction update in response.Updates)
                {
                    if (update.Id == production.Id)
                    {
                        foreach (string packageId in packageIds)
                        {
                            // Ids with no compatible component are skipped silently here; the
                            // count checks below report them.
                            UpdatePackage updatePackage = update.Packages.FindNewest(packageId, productionVersionName, productionVersionCode, UpdatePackageType.Component);
                            if (updatePackage != null)
                            {
                                downloadPackages.Add(updatePackage);
                            }
                        }

                    }
                }
                // No match at all is a failure. For ids ["a","b"] the error text is "Unable to
                // find module:a,b".
                if (downloadPackages.Count < 1)
                {
                    this.ErrorText = "Unable to find module:" + string.Join(",", packageIds);
                    Trace.WriteLine(ErrorText, "DownloadPackagesTask.OnWork");
                    return false;
                }
                else if (downloadPackages.Count != packageIds.Length)
                {
                    Trace.WriteLine(string.Join(",", packageIds), "DownloadPackagesTask.OnWork.packageIds");
                    Trace.WriteLine(string.Join(",", downloadPackages.ConvertAll<string>(delegate (UpdatePackage x) { return x.Id; }).ToArray()), "DownloadPackagesTask.OnWork.downloadPackages");
                }

                this.StepCount = 1; //begin download progress
                // needCheckInstalled is false, so the inner task keeps already-installed packages,
                // installs without asking CanInstallUpdatePackage, and does not raise the
                // production's version afterwards.
                downloadTask = new PackagesDownloadTask(production, response, downloadPackages, install, false);
                PackagesDownloadTask.Scheduler.Add(downloadTask);
                return ExecuteTask(downloadTask);
            }

            return false; //run failure

        }

        /// <summary>
        /// Delegates only after a successful run without auto-install; otherwise it returns a
        /// DummyAsyncTask built with false.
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

        public override object Result
        {
            get { return this.response; }
        }



    }
}
