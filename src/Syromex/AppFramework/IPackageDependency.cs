/*
 * A dependency on another package, given by string id plus version name and code.
 */
namespace Syromex.AppFramework
{
	public interface IPackageDependency : INamespaceId
	{
		string VersionName { get; }
		int VersionCode { get; }
	}
}
