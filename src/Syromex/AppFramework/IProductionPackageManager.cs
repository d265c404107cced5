/*
 * Receives package install and removal reports keyed by production id and package id; the install
 * report returns the resulting IProductionPackage.
 */
namespace Syromex.AppFramework
{
	public interface IProductionPackageManager
	{
        IProductionPackage OnPackageInstall(string productionId, string packageId,
            string name, string version, int versionCode, string installPath, string executablePath);

        void OnPackageRemove(string productionId, string packageId, string reason);
	}
}
