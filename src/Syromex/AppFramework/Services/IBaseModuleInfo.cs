/*
 * Adds publisher and version data to a namespaced identity, compares itself against another
 * version name and code, and loads its fields from a store node.
 */
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
  public interface IBaseModuleInfo : INamespaceIdInfo
  {
    string Publisher { get; }

    string VersionName { get; }
    int VersionCode { get; }

    int CompareVersion(string versionName, int versionCode);

    void Load(IProductionStoreNode node);
  }
}
