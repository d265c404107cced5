using System;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Maps a package type to its wire string and back, with the module-type strings of the WAS
    /// ("exe", "lib", "res", "link", "product"). Anything else is Unknown.
    /// </summary>
    internal static class PackageTypeHelper
    {
        public static PackageType FromWasString(string value)
        {
            switch (value)
            {
                case "exe":
                    return PackageType.Executable;
                case "lib":
                    return PackageType.Library;
                case "res":
                    return PackageType.Resource;
                case "link":
                    return PackageType.Link;
                case "product":
                    return PackageType.Product;
                default:
                    return PackageType.Unknown;
            }
        }

        public static String ToWasString(PackageType type)
        {
            switch (type)
            {
                case PackageType.Executable:
                    return "exe";
                case PackageType.Library:
                    return "lib";
                case PackageType.Resource:
                    return "res";
                case PackageType.Link:
                    return "link";
                case PackageType.Product:
                    return "product";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// Maps a platform to its wire string: the lower-case name, empty for Unknown.
    /// </summary>
    internal static class ProductionPlatformHelper
    {
        public static String ToWASString(ProductionPlatform platform)
        {
            if (platform == ProductionPlatform.Unknown)
                return string.Empty;
            return platform.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// The pid a provider passes to ProductionManager when it looks a production up by id alone.
    /// </summary>
    internal static class ProductionProviderUsage
    {
        public const int Normal = 0;
    }

    /// <summary>
    /// Event data of ProductionAdded and ProductionRemoved.
    /// </summary>
    internal class ProductionEventArgs : EventArgs, IProductionEventArgs
    {
        private IProduction production;

        public ProductionEventArgs(IProduction production)
        {
            this.production = production;
        }

        public IProduction Production
        {
            get { return production; }
        }
    }
}
