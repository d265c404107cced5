/*
 * COM dispatch sink for the two production-list events, with DispIds 1 and 2 fixed for late-bound
 * clients.
 */
using System.Runtime.InteropServices;

namespace Syromex.AppFramework
{
    public interface IProductionManagerEventHandlers
    {
        [DispId(1)]
        void ProductionAdded(object sender, IProductionEventArgs e);
        [DispId(2)]
        void ProductionRemoved(object sender, IProductionEventArgs e);
    }
}
