/*
 * Tells whether a given version name and code is the installed one.
 */
namespace Syromex.AppFramework
{
	public interface IVersionedInstallable
	{
		bool IsInstalledVersion(string versionName, int versionCode);
	}
}
