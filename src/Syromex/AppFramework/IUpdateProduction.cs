/*
 * Updates for one production: its packages and its versions.
 */
namespace Syromex.AppFramework
{
    public interface IUpdateProduction
	{
        string Id { get; }
		string Name { get; }
        IUpdatePackageCollection Packages { get; }
		IUpdateVersionCollection Versions { get; }
    }
}
