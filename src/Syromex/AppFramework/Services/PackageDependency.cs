using Syromex.AppFramework.Modules;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// A package's dependency: a module dependency seen through IPackageDependency.
    /// </summary>
    internal class PackageDependency : ModuleDependency, IPackageDependency
    {
        public PackageDependency(string id, string versionName, int versionCode)
            : base(id, versionName, versionCode)
        {
        }
    }

    /// <summary>
    /// The dependencies of a package; dependencies hold no executable path, so Get matches the id.
    /// </summary>
    internal class PackageDependencyCollection : ModuleDependencyCollection, IPackageDependencyCollection
    {
        IPackageDependency IPackageDependencyCollection.Find(string id)
        {
            return Find(id) as IPackageDependency;
        }

        IPackageDependency IPackageDependencyCollection.Get(string id, string executablePath)
        {
            return Find(id) as IPackageDependency;
        }

        IPackageDependency IPackageDependencyCollection.this[int index]
        {
            get { return (IPackageDependency)base[index]; }
        }
    }
}
