/*
 * Common load contract: Load starts a sync of the given kind, and SyncState and SyncVersion report
 * its state and version.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface ISyncService
    {
        SyncLoadState SyncState { get; }
        int SyncVersion { get; }

        IAsyncTask Load(SyncLoadKind loadkind, object userState);
    }
}
