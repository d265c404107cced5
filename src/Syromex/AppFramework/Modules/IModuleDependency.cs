/*
 * Identifies a required module by id, together with a version name and a numeric version code.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Modules
{
  interface IModuleDependency
  {
    string Id { get; }
    string VersionName { get; }
    int VersionCode { get; }
  }
}
