/*
 * Installs the packages of an update response for each production that is already known locally,
 * and reports progress in steps. For each such production it asks the production to stop, waits a
 * second, then runs a PackageInstallTask for each package and notifies the production after each
 * one. It then records the installed version. A failed stop or install ends the run, and the
 * response file is deleted only after a fully successful run.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    class UpdateInstallTask : AsyncTask
    {
        UpdateResponse updateResponse;
        public UpdateInstallTask(UpdateResponse response, object userState)
        {
            updateResponse = response;
            this.userState = userState;
        }

        protected override bool OnWork(object workUserState)
        {
            // Example: 2 productions with 5 packages in all give 8 steps: one at the start, one
            // per production stopped and one per package installed.
            StepCount = updateResponse.ProductionCount + updateResponse.UpdatePackageCount + 1;

            IncStep();

            bool ret = true;
            foreach (UpdateProduction prodution in updateResponse.Updates)
            {
                // Productions not found locally are skipped without affecting the result.
                var production = ProductionManager.Instance.Find(0, prodution.Id);
                if (production != null)
                {
                    CancelableEventArgs e = new CancelableEventArgs();

                    System.Diagnostics.Trace.WriteLine("UpdateInstallTask production.Kill.");
                    if (production.Kill(e))
                    {
                        IncStep();

                        // Pauses one second after the production stops, before any package is
                        // installed.
                        Sleep(1000);

                        int versionCode = 0;
                        foreach (var package in prodution.Packages)
                        {
                            // Tracks the highest ProductVersionCode among the packages attempted.
                            if (package.ProductVersionCode > versionCode)
                            {
                                versionCode = package.ProductVersionCode;
                            }

                            var begin = DateTimeUtils.ToEpoch(OnlineDateTime.UtcNow);
                            var task = new PackageInstallTask(production, package);
                            ret &= ExecuteTask(task);
                            if (!ret)
                            {
                                break;
                            }
                            production.OnUpdateInstalled(package, task.InstallPath);
                            IncStep();
                        }
                        if (!ret) 
                        {
                            break;
                        }
                        // Falls back to HighestVersion when no version matches the code; nothing
                        // is recorded if both are null.
                        var ver = prodution.GetVersion(versionCode);
                        if (ver == null)
                        {
                            ver = prodution.HighestVersion;
                        }
                        if (ver != null)
                        {
                            production.UpdateInstallVersion(ver.VersionName, ver.VersionCode);
                        }
                    }
                    else
                    {
                        // A stop refused through the event's Cancel flag cancels this whole task;
                        // either way the run fails.
                        if (e.Cancel)
                        {
                            Cancel();
                        }
                        ret = false;
                        break;
                    }
                }
            }
            if (ret)
            {
                updateResponse.DeleteFile();
            }

            return ret;
        }
    }
}
