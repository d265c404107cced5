/*
 * Async task that also carries an IBuyOrder; IProduction.GetOrder returns this type.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IOrderInfoAsyncTask : IAsyncTask
    {
        IBuyOrder Order { get; }
    }
}
