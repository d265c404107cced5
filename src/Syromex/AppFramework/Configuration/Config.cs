/*
 * Fixes, once and in a static constructor, every on-disk location the framework uses, and exposes
 * them as read-only properties or as builders that add a per-item ".dat" file name. All data paths
 * hang off a root under the machine-wide CommonApplicationData folder, named after the company,
 * then "WAF". Only the application folder comes from the running module's location. Only the
 * Tokens folder is created here; every other value is just a string, so its owner must create any
 * missing directory. The two service-URL properties are the only settable members.
 */
using System;
using System.IO;
using System.Reflection;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Forms;

namespace Syromex.AppFramework.Configuration
{
    public static class Config
    {
        /// <summary>
        /// Directory that holds the running module, taken from SimpleApplication.ModulePath.
        /// </summary>
        static readonly string appFolder;
        /// <summary>
        /// Every other path except appFolder is built under this root.
        /// </summary>
        static readonly string rootFolder; //all admin data root
        /// <summary>
        /// Also the parent of the download task store and of the ReadyUpdate files built by
        /// GetReadyUpdatePath.
        /// </summary>
        static readonly string downloadFolder;
        static readonly string downloadTaskStorePath;
        static readonly string productionStorePath;
        static readonly string packageInstallLogPath;
        /// <summary>
        /// Folder, not file; GetPackagesStorePath adds a per-id ".dat" name inside it.
        /// licenseStorePath and purchaseStorePath work the same way.
        /// </summary>
        static readonly string packagesStorePath;
        static readonly string tokenStorePath;
        /// <summary>
        /// The only folder the static constructor tries to create.
        /// </summary>
        static readonly string newTokensFolder;
        static readonly string dataCollectionPath;
        static readonly string licenseUseLogsPath;
        static readonly string imageCachePath;
        static readonly string licenseStorePath;
        static readonly string dataControlPath;
        static readonly string advertisingPath;
        static readonly string exceptionLogsPath;
        static readonly string wafupdaterPath;       //frame update path
        static readonly string purchaseStorePath;
        static readonly string usedProductionPath;
        static readonly string systemAttribPath;
        static readonly string newsReadPath;
        static readonly string systemConfigPath;

       
        /// <summary>
        /// rootFolder must be assigned before the derived paths, which are all combined from it. An
        /// exception outside the inner try, for example from GetCompanyName or ModulePath, makes
        /// the type initializer fail, and every later access to Config then throws
        /// TypeInitializationException.
        /// </summary>
        static Config()
        {
            appFolder = System.IO.Path.GetDirectoryName(SimpleApplication.ModulePath);
            // For a company attribute "Acme" on Windows this gives something like
            // C:\ProgramData\Acme\WAF.
            rootFolder = PathUtils.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                GetCompanyName(),
                "WAF"
                );

            downloadFolder = PathUtils.Combine(rootFolder, "Download");
            downloadTaskStorePath = PathUtils.Combine(downloadFolder, "DownloadStore.dat");
            productionStorePath = PathUtils.Combine(rootFolder, "ProductionStore.dat");
            packageInstallLogPath = PathUtils.Combine(rootFolder, "PackageInstallLogStore.dat");
            tokenStorePath = PathUtils.Combine(rootFolder, "TokenStore.dat");
            newTokensFolder = PathUtils.Combine(rootFolder, "Tokens");
            // A failure to create the Tokens folder is swallowed, so the type still initializes.
            // The folder may then be missing, and its users must cope with that.
            try
            {
                if (!Directory.Exists(newTokensFolder))
                {
                    Directory.CreateDirectory(newTokensFolder);
                }
            }
            catch (Exception)
            { }
            dataCollectionPath = PathUtils.Combine(rootFolder, "ProductFeatures");
            licenseUseLogsPath = PathUtils.Combine(rootFolder, "LicenseUseLogs.dat");
            licenseStorePath = PathUtils.Combine(rootFolder, "LicenseStore");
            packagesStorePath = PathUtils.Combine(rootFolder, "Packages");
            imageCachePath = PathUtils.Combine(rootFolder, "ImageCache");
            dataControlPath = PathUtils.Combine(rootFolder, "DataControlStore.dat");
            advertisingPath = PathUtils.Combine(rootFolder, "AdvertisingStore.dat");
            exceptionLogsPath = PathUtils.Combine(rootFolder, "ExceptionLogs");
            wafupdaterPath = PathUtils.Combine(rootFolder, "Update");
            purchaseStorePath = PathUtils.Combine(rootFolder, "PurchaseStore");
            usedProductionPath = PathUtils.Combine(rootFolder, "ProdUsedStore.dat");
            systemAttribPath = PathUtils.Combine(rootFolder, "SystemAttrStore.dat");
            newsReadPath = PathUtils.Combine(rootFolder, "NewsMarkRead.dat");
            systemConfigPath = PathUtils.Combine(rootFolder, "SystemConfigStore.dat");
        }

        /// <summary>
        /// Reads the first AssemblyCompanyAttribute of the executing assembly, which is the
        /// assembly that contains Config, not necessarily the entry application. It falls back to
        /// SimpleApplication.CompanyName when that assembly has no such attribute. Because the
        /// static constructor calls it, the root folder name is fixed at first use of Config.
        /// </summary>
        public static string GetCompanyName()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            if (assembly != null)
            {
                object[] atts = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (atts != null && atts.Length > 0)
                {
                    return ((AssemblyCompanyAttribute)atts[0]).Company;
                }
            }
            return SimpleApplication.CompanyName;
        }

        /// <summary>
        /// The web service's address. An application or a test may point it elsewhere.
        /// </summary>
        public static string WasServiceUrl { get; set; } = "http://was.example/v1/";

        /// <summary>
        /// The shop's address. An application or a test may point it elsewhere.
        /// </summary>
        public static string ShopServiceUrl { get; set; } = "https://shop.storefront.example/index.php?";

        public static string RootFolder
        {
            get { return rootFolder; }
        }

        public static string AppFolder
        {
            get { return appFolder; }
        }

        /// <summary>
        /// Computed on every read rather than cached in a field.
        /// </summary>
        public static string AppResourcesFolder
        {
            get { return Path.Combine(appFolder, "Resources"); }
        }

        public static string DownloadFolder
        {
            get { return downloadFolder; }
        }

        public static string DownloadTaskStorePath
        {
            get { return downloadTaskStorePath; }
        }

        public static string ProductionStorePath
        {
            get { return productionStorePath; }
        }

        public static string PackageInstallLogPath
        {
            get { return packageInstallLogPath; }
        }

        /// <summary>
        /// The id is joined as given; for id "abc" the result is &lt;root&gt;\Packages\abc.dat.
        /// </summary>
        public static string GetPackagesStorePath(string id)
        {
            return PathUtils.Combine(packagesStorePath, id + ".dat");
        }

        public static string GetLicenseStorePath(string id)
        {
            return PathUtils.Combine(licenseStorePath, id + ".dat");
        }

        public static string GetPurchaseStorePath(string id)
        {
            return PathUtils.Combine(purchaseStorePath, id + ".dat");
        }

        public static string UsedProductionPath
        {
            get
            {
                return usedProductionPath;
            }
        }

        public static string SystemAttribPath
        {
            get
            {
                return systemAttribPath;
            }
        }

        public static string SystemConfigPath
        {
            get
            {
                return systemConfigPath;
            }
        }

        /// <summary>
        /// Ready-update files sit next to the download store, named ReadyUpdate_&lt;id&gt;.dat; for
        /// id "7" that is &lt;root&gt;\Download\ReadyUpdate_7.dat.
        /// </summary>
        public static string GetReadyUpdatePath(string id)
        {
            return PathUtils.Combine(downloadFolder, string.Format("ReadyUpdate_{0}.dat", id));

        }

        /// <summary>
        /// Goes through the ImageCachePath property, so it shares the single imageCachePath value.
        /// </summary>
        public static string GetImageCacheFilePath(string fileName)
        {
            return Path.Combine(ImageCachePath, fileName);
        }

        public static string TokenStorePath
        {
            get { return tokenStorePath; }
        }
        /// <summary>
        /// Backed by the folder the static constructor tried to create.
        /// </summary>
        public static string NewTokenStoreFolder
        {
            get { return newTokensFolder; }
        }

        public static string DataCollectionPath
        {
            get { return dataCollectionPath; }
        }

        public static string LicenseUseLogsPath
        {
            get { return licenseUseLogsPath; }
        }

        public static string ImageCachePath
        {
            get { return imageCachePath; }
        }

        public static string DataControlPath
        {
            get { return dataControlPath; }
        }

        public static string AdvertisingPath
        {
            get { return advertisingPath; }
        }

        public static string ExceptionLogsFolder
        {
            get { return exceptionLogsPath; }
        }

        public static string WafupdaterPath
        {
            get { return wafupdaterPath; }
        }

        public static string NewsMarkReadPath
        {
            get { return newsReadPath; }
        }
    }
}
