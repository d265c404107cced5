/*
 * Added and removed notifications, both using IProductionEventHandler.
 */
namespace Syromex.AppFramework
{
    public interface IProductionManagerEvents
    {
		event IProductionEventHandler ProductionAdded;
		event IProductionEventHandler ProductionRemoved;
	}
}
