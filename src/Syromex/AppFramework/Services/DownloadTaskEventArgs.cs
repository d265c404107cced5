/*
 * Hands a single download task to event handlers through a read-only Task property.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    public class DownloadTaskEventArgs : IDownloadTaskEventArgs
    {
        private IDownloadTask task;

        public DownloadTaskEventArgs(IDownloadTask task)
        {
            this.task = task;
            
        }

        public IDownloadTask Task
        {
            get { return task; }
        }

    }
}
