/*
 * Downloads a chosen set of packages by id, optionally installing them, as one download task.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IPackagesDownloadable
    {
        IDownloadAsyncTask DownloadPackages(string[] packageIds, bool install, object userState);
    }
}
