/*
 * Holds the record of one installed update package. It is built either from a production and
 * package at install time, stamped with the local time, or from a stored node, and it writes
 * itself back with Save. Load and Save use the same value names. Dates are written in the
 * round-trip "o" format and read back with invariant format info. The package type is stored as
 * its integer value. Callers read the record through its properties, and CompareVersion defers to
 * VersionInfo.
 */
using System;

using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;
using System.Globalization;

namespace Syromex.AppFramework.Services
{
    class UpdateInstallLog : IUpdateInstallLog
    {
        private String pid;
        private String packageId;
        private VersionInfo version;
        private Int32 useVersionCode;
        private String desc;
        private String sourceUrl;
        private UpdatePackageType packageType;
        private DateTime releaseDate;
        private Int64 size;
        private Boolean autoDownload;
        private Boolean autoUpgrade;
        private String installPath;
        private DateTime installDate;

        /// <summary>
        /// version must exist before Load runs, because Load writes into its Name and Code.
        /// </summary>
        public UpdateInstallLog(IProductionStoreNode node)
        {
            version = new VersionInfo();
            Load(node);
        }

        /// <summary>
        /// installDate is local time taken at construction, not read from the package.
        /// </summary>
        public UpdateInstallLog(IProduction production, IUpdatePackage package,
            String installPath)
        {
            version = new VersionInfo();
            pid = production.Id;
            packageId = package.Id;
            desc = package.WhatsNew;
            version.Name = package.VersionName;
            version.Code = package.VersionCode;
            useVersionCode = package.UseVersionCode;
            sourceUrl = package.SourceUrl;
            packageType = package.PackageType;
            releaseDate = package.ReleaseDate;
            this.size = package.Size;
            this.autoDownload = package.AutoDownload;
            this.autoUpgrade = package.AutoUpgrade;
            this.installPath = installPath;
            installDate = DateTime.Now;
        }

        public void Load(IProductionStoreNode node)
        {
            // A missing value falls back to its default: an empty string, 0 or false.
            this.pid = Convert.ToString(node.GetValue("PID", String.Empty));
            this.packageId = Convert.ToString(node.GetValue("PackageId", String.Empty));
            version.Name = Convert.ToString(node.GetValue("VersionName", String.Empty));
            version.Code = Convert.ToInt32(node.GetValue("VersionCode", 0));
            this.useVersionCode = Convert.ToInt32(node.GetValue("useVersionCode", 0));
            this.desc = Convert.ToString(node.GetValue("Description", String.Empty));
            this.sourceUrl = Convert.ToString(node.GetValue("SourceUrl", String.Empty));
            // UpdatePackageType.Unknown is the fallback passed for a missing or unconvertible
            // type.
            this.packageType = EnumUtils.ToEnum<UpdatePackageType>(node.GetValue("PackageType", String.Empty), UpdatePackageType.Unknown);
            this.autoDownload = Convert.ToBoolean(node.GetValue("AutoDownload", false));
            this.autoUpgrade = Convert.ToBoolean(node.GetValue("AutoUpgrade", false));
            // Read with invariant format info to match the "o" strings Save writes.
            this.releaseDate = Convert.ToDateTime(node.GetValue("ReleaseDate", String.Empty), DateTimeFormatInfo.InvariantInfo);
            this.installDate = Convert.ToDateTime(node.GetValue("InstallDate", String.Empty), DateTimeFormatInfo.InvariantInfo);
            this.size = Convert.ToInt64(node.GetValue("Size", 0L));
            installPath = Convert.ToString(node.GetValue("InstallPath", String.Empty));
        }

        public void Save(IProductionStoreNode node)
        {
            node.SetValue("PID", this.pid);
            node.SetValue("PackageId", this.packageId);
            node.SetValue("VersionName", this.version.Name);
            node.SetValue("VersionCode", this.version.Code);
            node.SetValue("useVersionCode", this.useVersionCode);
            node.SetValue("Description", this.desc);
            node.SetValue("SourceUrl", this.sourceUrl);
            // Stored as the enum's numeric value in string form, not its name.
            node.SetValue("PackageType", ((Int32)this.packageType).ToString());
            node.SetValue("AutoDownload", this.autoDownload);
            node.SetValue("AutoUpgrade", this.autoUpgrade);
            // The "o" format keeps full precision and the DateTime kind marker, independent of the
            // machine's culture.
            node.SetValue("ReleaseDate", releaseDate.ToString("o"));
            node.SetValue("InstallDate", installDate.ToString("o"));
            node.SetValue("Size", this.size);
            node.SetValue("InstallPath", installPath);
        }

        #region IUpdatePackage 成员

        /// <summary>
        /// Returns VersionInfo.CompareTo's result; UpdateInstallLogCollection treats 0 as the same
        /// version.
        /// </summary>
        public Int32 CompareVersion(String versionName, Int32 versionCode)
        {
            return version.CompareTo(versionName, versionCode);
        }

        public String ProductionId
        {
            get { return pid; }
        }

        public String PackageId
        {
            get { return packageId; }
        }

        public String VersionName
        {
            get { return version.Name; }
        }

        public Int32 VersionCode
        {
            get { return version.Code; }
        }

        public Int32 UseVersionCode
        {
            get { return useVersionCode; }
        }

        public DateTime ReleaseDate
        {
            get { return releaseDate; }
        }

        public Int64 Size
        {
            get { return size; }
        }

        public bool AutoDownload
        {
            get { return autoDownload; }
        }

        public String Description
        {
            get { return desc; }
        }

        public UpdatePackageType PackageType
        {
            get { return packageType; }
        }

        public String SourceUrl
        {
            get { return sourceUrl; }
        }

        public String InstallPath
        {
            get { return installPath; }
        }

        public DateTime InstallDate
        {
            get { return installDate; }
        }
        #endregion
    }
}
