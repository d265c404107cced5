/*
 * Copies one file to another as an async task. The base copy task is built with no streams. OnWork
 * opens the source, creates the destination folder if needed and then the destination file,
 * assigns both streams and runs the base copy. Both files are closed when the copy returns.
 */
using System.IO;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Common
{
    public class AsyncCopyFileToFile : AsyncCopyStreamTask
    {
        string sourcePath;
        string destPath;
        public AsyncCopyFileToFile(string sourcePath, string destPath, int bufferSize, AsyncTaskCompletedEventHandler complted, object userState)
            : base(null, null, bufferSize, complted, userState)
        {
            this.sourcePath = sourcePath;
            this.destPath = destPath;
        }

        protected override bool OnWork(object workUserState)
        {
            using (var fileStream = File.OpenRead(sourcePath))
            {
                this.source = fileStream;
                var fileInfo = new FileInfo(destPath);
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
                // FileInfo.Create truncates an existing destination file.
                using (var fileStream2 = fileInfo.Create())
                {
                    this.destination = fileStream2;
                    return base.OnWork(workUserState);
                }
            }
        }
    }
}
