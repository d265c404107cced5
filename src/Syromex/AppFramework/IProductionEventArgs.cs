/*
 * Event data carrying the production an event concerns.
 */
namespace Syromex.AppFramework
{
	public interface IProductionEventArgs
	{
		IProduction Production { get; }
	}

}
