namespace Syromex.AppFramework
{
	/// <summary>
	/// A package of a production: installed and removed through IProductionPackageManager.
	/// </summary>
	public interface IProductionPackage : IInstallable
	{
	}
}
