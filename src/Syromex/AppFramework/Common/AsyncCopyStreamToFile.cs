/*
 * Copies a caller-supplied stream into a file as an async task. OnWork creates the destination
 * folder and file, assigns the file as the destination, runs the base copy and closes the file
 * when the copy returns.
 */
using System.IO;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Common
{
    public class AsyncCopyStreamToFile : AsyncCopyStreamTask
    {
        string destPath;
        public AsyncCopyStreamToFile(Stream source,  string destPath, int bufferSize,  AsyncTaskCompletedEventHandler complted, object userState)
            : base(source, null, bufferSize, complted, userState)
        {
            this.destPath = destPath;
        }

        protected override bool OnWork(object workUserState)
        {
            var fileInfo = new FileInfo(destPath);
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }
            // An existing file at destPath is truncated.
            using (var fileStream = fileInfo.Create())
            {
                this.destination = fileStream;
                return base.OnWork(workUserState);
            }
        }
    }
}
