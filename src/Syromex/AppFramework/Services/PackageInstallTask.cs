using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Installs one downloaded update package. A zip archive (a component) is unpacked into the
    /// install path; any other file is a setup program, run silently ("/S") in the install path
    /// until it exits, and an exit code other than 0 fails the install. The owner records the
    /// install afterwards (OnUpdateInstalled / OnPackageInstalled).
    /// </summary>
    internal class PackageInstallTask : AsyncTask
    {
        /// <summary>
        /// Installs run one at a time.
        /// </summary>
        public static AsyncTaskParallelScheduler Scheduler = new AsyncTaskParallelScheduler(1);

        private IProduction production;
        private UpdatePackage package;
        private string installPath;

        public PackageInstallTask(IProduction production, UpdatePackage package)
        {
            this.production = production;
            this.package = package;
            this.installPath = GetInstallPath(production, package);
        }

        /// <summary>
        /// The WAF updater goes to Config.WafupdaterPath; a component already installed keeps
        /// its path; everything else goes to the production's install path.
        /// </summary>
        private static string GetInstallPath(IProduction production, UpdatePackage package)
        {
            if (package.Id == ProductionManager.WAFUpdateId)
                return Config.WafupdaterPath;
            if (package.PackageType == UpdatePackageType.Component)
            {
                IProductionPackage installed = production.Packages.Find(package.Id);
                if (installed != null && !string.IsNullOrEmpty(installed.InstallPath))
                    return installed.InstallPath;
            }
            return production.InstallPath;
        }

        public string InstallPath
        {
            get { return installPath; }
        }

        protected override bool OnWork(object workUserState)
        {
            string fileName = package.LocalFileName;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName) || string.IsNullOrEmpty(installPath))
            {
                ErrorText = "Update package file or install path missing: " + package.Id;
                return false;
            }

            if (IsZipFile(fileName))
            {
                return Extract(fileName, installPath);
            }

            if (!Directory.Exists(installPath))
                Directory.CreateDirectory(installPath);
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, "/S");
            startInfo.WorkingDirectory = installPath;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            AsyncExecuteProcessTask setup = new AsyncExecuteProcessTask(startInfo, ExecuteWait.WaitUntilTerminated);
            bool result = ExecuteTask(setup);
            if (!result)
            {
                ErrorCode = setup.ErrorCode;
                ErrorText = setup.ErrorText;
            }
            return result;
        }

        private static bool IsZipFile(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                return stream.ReadByte() == 'P' && stream.ReadByte() == 'K';
            }
        }

        /// <summary>
        /// Existing files are overwritten.
        /// </summary>
        private bool Extract(string fileName, string destFolder)
        {
            try
            {
                string root = Path.GetFullPath(destFolder);
                using (ZipArchive archive = ZipFile.OpenRead(fileName))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string dest = Path.Combine(root, entry.FullName);
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(dest);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(dest));
                        entry.ExtractToFile(dest, true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.Write("Install package error: ", ex);
                ErrorText = ex.Message;
                return false;
            }
        }
    }
}
