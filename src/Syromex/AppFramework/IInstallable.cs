/*
 * Install state of a module: OnInstall and OnRemove take install and removal reports, Refresh
 * returns success, and the properties expose path, date, SKU and dependencies.
 */
using System;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IInstallable : IBaseModuleInfo
    {
        bool OnInstall(string publisher, string name, string version, int versionCode,
            string installPath, string executablePath);
        bool OnRemove(string reason);

        bool Refresh();

        string InstallPath { get; }
        DateTime InstallDate { get; }
        bool IsInstalled { get; }

        string Sku { get; set; }


        /// <summary>
        /// IProductionPackage2 declares a typed Dependencies collection that hides this string
        /// array.
        /// </summary>
        string[] Dependencies { get; }

        bool IsCustomized { get; }
        bool TipsEnable { get; }
	}
}
