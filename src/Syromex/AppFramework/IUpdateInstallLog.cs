/*
 * Record of one installed update: which production and package, the package details, and where and
 * when it was installed.
 */
using System;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IUpdateInstallLog
    {
        string ProductionId { get; }
        string PackageId { get; }
        string Description { get; }
        DateTime ReleaseDate { get; }
        /// <summary>
        /// Size is a long, so sizes past the int range fit.
        /// </summary>
        long Size { get; }
        string VersionName { get; }
        int VersionCode { get; }
        int UseVersionCode { get; }
        string SourceUrl { get; }
        UpdatePackageType PackageType { get; }
        bool AutoDownload { get; }
        string InstallPath { get; }
        DateTime InstallDate { get; }
    }
}
