/*
 * An asynchronous download task whose Install method, given a caller state object, returns a
 * second asynchronous task.
 */
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Modules;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
  public interface IDownloadAsyncTask : IAsyncTask
  {
    IAsyncTask Install(object userState);
  }
}
