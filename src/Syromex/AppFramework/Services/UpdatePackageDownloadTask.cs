/*
 * Downloads an update package to the download folder through DownloadServices, trying up to three
 * times. Each attempt waits for the download, copies its step and error, and verifies the file's
 * MD5 when the package names one, deleting the file on a mismatch. Attempts end on success or
 * cancellation, with a three-second pause between failed ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    internal class UpdatePackageDownloadTask : AsyncTask
    {
        private UpdatePackage package;
        private DownloadTaskStep taskStep;

        public DownloadTaskStep TaskStep
        {
            get { return taskStep; }
        }

        public UpdatePackageDownloadTask(UpdatePackage package)
        {
            this.package = package;
        }

        protected override bool OnWork(object workUserState)
        {
            this.StepCount = 1;
            bool isSuccess = false;

            // No pause follows the third attempt or a cancel.
            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                if (this.IsCancelled)
                    break;

                IDownloadTask downloadTask = DownloadServices.Instance.Tasks.Add(
                    Config.DownloadFolder, package.Name, string.Empty, package.SourceUrl, string.Empty, package.Size, DownloadTaskType.Update, package.MD5);
                isSuccess = this.WaitTaskDone(downloadTask);
                try
                {
                    taskStep = downloadTask.TaskStep;
                    this.ErrorCode = downloadTask.ErrorCode;
                    this.ErrorText = downloadTask.ErrorText;

                    if (isSuccess)
                    {
                        string localFileName = downloadTask.DestFileName;
                        package.LocalFileName = localFileName;
                        // 校验文件MD5
                        if (!StringUtils.IsNullOrWhiteSpace(package.MD5))
                        {
                            string fileMd5 = HashHelper.ComputeFileMD5(localFileName);
                            // Hex digests compare ignoring case; an empty or whitespace MD5 skips
                            // this check and keeps the download's own result.
                            isSuccess = string.Equals(fileMd5, package.MD5, StringComparison.CurrentCultureIgnoreCase);
                            // 文件MD5错误
                            if(!isSuccess) 
                            {
                                ErrorCode = 10000;
                                ErrorText = "Update file MD5 checksum error";
                                // 删除更新文件
                                package.DeleteLocalFile();
                                Trace.WriteLine(string.Format("{0} MD5 error {1}:{2}", package.Id, package.MD5, fileMd5), 
                                    "UpdatePackageDownloadTask.OnWork");
                            }
                        }

                        if (isSuccess)
                            break;
                    }
                }
                finally
                {
                   // The download entry is removed after every attempt, successful or not, even
                   // when the checks throw.
                   downloadTask.Remove(false);
                }

                // 下载不成功，延长等待。
                if (!this.IsCancelled && retryCount + 1 < 3)
                    this.Sleep(3000);
            }

            // Holds the last attempt's outcome; a cancel before the first attempt returns false.
            return isSuccess;
        }
    }
}
