/*
 * Saves an object's state asynchronously, paired with ISyncService for loading.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
    public interface ISyncSaveService
    {
        IAsyncTask Save(object userState);
    }
}
