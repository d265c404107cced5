/*
 * Counts of running clients and productions, and LockServer to hold or release the server.
 */
namespace Syromex.AppFramework
{
    public interface IProductionRunningManager
    {
        int RuningClientCount { get; }
        int RuningProductionCount { get; }
        void LockServer(bool locked);
    }
}
