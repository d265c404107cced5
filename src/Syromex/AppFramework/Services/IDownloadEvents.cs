/*
 * Raises events when a download task is added or removed.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
  public interface IDownloadEvents
  {
    event DownloadTaskEventHandler TaskAdded;
    event DownloadTaskEventHandler TaskRemoved;
  }
}
