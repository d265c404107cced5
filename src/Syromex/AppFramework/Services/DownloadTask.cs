/*
 * Downloads one file from a URL into a temporary file beside its destination path, using several
 * HTTP part tasks at once, then renames the finished file. OnWork runs Download, which first calls
 * Init. Init gets the size with a HEAD request, checks any existing destination or temp file
 * against that size and an optional MD5, creates the folder and checks free disk space. Download
 * then starts one HttpDownloadTask; its PartialChange event may add more, and DownloadCompleted
 * records each finished part and adds another while parts remain. The last part to finish releases
 * Download, with the tasks list and partialManager guarded by sync, while Load and Save write
 * these fields to a store node so a download can resume.
 */
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Declares IDownloadTaskHandlers as the event source interface that COM clients of this class
    /// connect to.
    /// </summary>
    [ComSourceInterfaces(typeof(IDownloadTaskHandlers))]
    class DownloadTask : AsyncTask, IDownloadTask, IDownloadFileTask, IDownloadTaskEvents
    {
        /// <summary>
        /// Added to the destination path by the DestFileName setter, so "d:\x\a.zip" downloads into
        /// "d:\x\a.zip.wafdl" until the rename.
        /// </summary>
        private const string DownloadTempExtension = ".wafdl";
    
        /// <summary>
        /// Caps running part tasks: the first task plus at most 4 more added by the PartialChange
        /// loop, which counts i from 1 to 4.
        /// </summary>
        private int limitThreads = 5;
        /// <summary>
        /// Shared by every instance; each constructor pre-increments it, so the first task made in
        /// a process gets id 1. Save does not write the id, so a task restored by Load gets a new
        /// one.
        /// </summary>
        private static int maxid;
        private int id;
        private string name;
        private string md5;
        private string folder;
        /// <summary>
        /// Keeps the file name exactly as supplied, possibly empty, while fileName holds the
        /// derived and cleaned name.
        /// </summary>
        private string inputFileName;
        private string fileName;
        private string destFileName;
        private string tempDestFileName;
        /// <summary>
        /// Set on the first OnWork only and restored by Load, so resumed runs keep the original
        /// start time.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Adds up only time spent downloading, across runs and across Load/Save.
        /// </summary>
        private TimeSpan elapseTime;
        /// <summary>
        /// Start of the current download run; DateTime.MinValue means no run is being timed.
        /// </summary>
        private DateTime downloadStartTime;
        private string sourceUrl;
        private string pageUrl;
        private long fileSize;
        private long downloadedLength;
        /// <summary>
        /// Kilobytes per second, set only after a successful rename in OnWork.
        /// </summary>
        private int speed;
        private bool useLocalProxy;
        private DownloadHost hostService;
        private DownloadTaskType taskType;
        private DownloadTaskStep taskStep;
        private DownloadErrorReason errorReason;
        private PartialManager partialManager;
        internal DownloadServicesImp owner;
        /// <summary>
        /// Guards the tasks list and the adding of part tasks, which happen on part-task callbacks
        /// and on cancel.
        /// </summary>
        private object sync = new object();

        /// <summary>
        /// Keeps Download waiting until DownloadCompleted finds no part tasks left.
        /// </summary>
        private ManualResetEvent downEvent;
        private List<HttpDownloadTask> tasks;
        private bool isRemoved;
        /// <summary>
        /// Remembered from Remove so that OnCompleted deletes the files once a running task stops.
        /// </summary>
        private bool deleteFile;

        public DownloadTask(string folder,string name, string fileName, string md5, string sourceUrl, string pageUrl, long fileSize, DownloadTaskType taskType, object userState)
        {
            id = ++maxid;
            this.folder = folder;
            this.name = name;
            this.sourceUrl = sourceUrl;
            this.pageUrl = pageUrl;
            this.fileSize = fileSize;
            this.inputFileName = fileName;
            if (string.IsNullOrEmpty(fileName))
            {
                Uri uri = new Uri(sourceUrl);
                if (uri.Segments.Length > 0)
                {
                    fileName = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
                }
                else
                {
                    fileName = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                }
            }
            this.fileName = PathUtils.ReplaceFileNameInvalidChars(fileName, '_');
            this.taskType = taskType;
            this.userState = userState;
            this.md5 = md5;

            // The setter also derives tempDestFileName, so the name must be final before this
            // line.
            DestFileName = Path.Combine(folder, this.fileName);
            // Starts from the supplied size; GetFileSize later replaces it with the server's
            // Content-Length.
            partialManager = new PartialManager(fileSize);
        }
        public DownloadTask(IProductionStoreNode node)
        {
            id = ++maxid;
            Load(node);
        }
        static DownloadTask()
        {
            // Runs once per process and raises the per-host connection limit for all
            // ServicePoints, so parallel part requests to one server are not held to the default
            // limit.
            ServicePointManager.DefaultConnectionLimit = 50;
        }

        protected override bool OnWork(object workUserState)
        {
            if (startTime == DateTime.MinValue)
            {
                startTime = DateTime.Now;
            }
            Download(sourceUrl);
            // Adds this run's download time; resetting to MinValue marks that no run is being
            // timed.
            if (downloadStartTime != DateTime.MinValue)
            {
                elapseTime += DateTime.Now - downloadStartTime;
                downloadStartTime = DateTime.MinValue;
            }

            // The rename happens only when no destination file exists; Init may already have
            // finished the file and returned early. A cancel ends the parts before it completes
            // this task, so a cancelled download is not renamed either.
            if (IsSuccess && !IsCancelled && !File.Exists(DestFileName))
            {
                try
                {
                    File.Move(tempDestFileName, DestFileName);
                    // Skips a zero elapsed time. With 10,485,760 bytes in 20 s, fileSize / 1024 is
                    // 10240, and 10240 / 20 gives 512 KB/s.
                    if (elapseTime.TotalSeconds != 0)
                    {
                        speed = (int)(fileSize / 1024 / elapseTime.TotalSeconds);
                    }
                }
                catch (Exception ex)
                {
                    // A failed rename fails the whole task with reason InvalidDisk; the temp file
                    // stays as it is.
                    Fail(ex);
                    errorReason = DownloadErrorReason.InvalidDisk;
                    Trace.WriteLine(ex, "DownloaderTask.OnWork()");
                }
            }
            GC.Collect();
            return base.OnWork(workUserState);

        }



        //获取文件大小
        //判断文件存在
        public void Download(string url)
        {
            // Nothing is started when Init declines (destination already complete, temp file
            // finished and renamed, no folder or no space) or when the task is already failed.
            if (!Init() || !IsSuccess)
            {
                return;
            }

            hostService = DownloadHost.Get(url);
            if (hostService.Init() == false)
            {
                return;
            }

            tasks = new List<HttpDownloadTask>();
            downEvent = new ManualResetEvent(false);

            // Probes the default proxy with a fixed URL only to decide useLocalProxy.
            IWebProxy proxy=WebRequest.DefaultWebProxy;
            if (proxy != null)
            {
                Uri proxyAddress = proxy.GetProxy(new Uri("http://www.syromex.com"));
                if (proxyAddress != null)
                {
                    useLocalProxy = string.Equals(proxyAddress.Host, "127.0.0.1", StringComparison.Ordinal) && proxyAddress.Port == 8888;
                }
            }

            #region 创建子任务并启动


            // StepCount is the number of parts; the loop below counts parts finished in an earlier
            // run, so progress resumes at, say, 3 of 10.
            TaskStep = DownloadTaskStep.Download;
            StepCount = partialManager.TotalPartials;

            for (int i = 0; i < partialManager.DownloadedCount; i++)
            {
                IncStep();
            }

            // The first part task gets false as its last argument, every later one true.
            HttpDownloadTask task = new HttpDownloadTask(hostService, url, tempDestFileName, fileSize, useLocalProxy, partialManager,false);
            // When e.IsSupport is set, up to limitThreads - 1 more tasks are added while parts
            // remain; otherwise the file is treated as one part.
            task.PartialChange += (sender, e) =>
            {
                if (e.IsSupport)
                {
                    lock (sync)
                    {
                        for (int i = 1; i < limitThreads; i++)
                        {
                            if (!partialManager.HasPartial)
                            {
                                break;
                            }
                            HttpDownloadTask leftTask =new HttpDownloadTask(hostService, url, tempDestFileName, fileSize, useLocalProxy, partialManager, true);
                            leftTask.Completed += DownloadCompleted;
                            tasks.Add(leftTask);
                        }
                    }
                }
                else
                {
                    partialManager.TotalPartials = 1;
                }

            };
            task.Completed += DownloadCompleted;
            task.Start();
            downloadStartTime = DateTime.Now;
            tasks.Add(task);

            #endregion
            
            // Blocks this worker thread until the last part task completes; the event is then
            // closed because each Download call creates a new one.
            downEvent.WaitOne();
            downEvent.Close();

        }

        /// <summary>
        /// Runs on each part task's completion, under sync. A successful part is counted and
        /// recorded, then replaced by a new task while parts remain, returning early so the event
        /// is not set. A failure other than cancel copies its error to this task. Only when the
        /// list is empty is Download released.
        /// </summary>
        void DownloadCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            lock (sync)
            {

                HttpDownloadTask task = sender as HttpDownloadTask;
                // Removal comes first so the empty-list check below sees this task as gone.
                tasks.Remove( task);

                if (e.Status == TaskCompletedStatus.Success)
                {
                    IncStep();
                    partialManager.Downloaded(task.Id);

                    if (!IsCancelled && IsSuccess && partialManager.HasPartial)
                    {
                        HttpDownloadTask leftTask = new HttpDownloadTask(hostService, sourceUrl, tempDestFileName, fileSize, useLocalProxy, partialManager, true);
                        leftTask.Completed += DownloadCompleted;
                        tasks.Add(leftTask);
                        return;
                    }
                }
                else if (e.Status != TaskCompletedStatus.Cancelled)
                {
                    // Once IsSuccess is false, later completions add no replacement tasks and the
                    // download winds down.
                    IsSuccess = false;
                    ErrorCode = e.ErrorCode;
                    ErrorText = e.ErrorText;
                }

                if (tasks.Count == 0)
                {
                    downEvent.Set();
                }
            }

        }

        bool Init()
        {
            bool bInit = true;
            try
            {
                // A failed HEAD request is recorded in ErrorText and ErrorCode but does not stop
                // Init.
                GetFileSize(sourceUrl);
                //如果文件存在，且文件大小匹配，返回
                //如果文件存在，但文件大小不匹配，删除目标文件
                FileInfo fi = new FileInfo(DestFileName);
                // An existing destination of the right size counts as done when no MD5 is given or
                // the MD5 matches. Returning false then skips downloading, and OnWork skips the
                // rename because the file exists; a size or MD5 mismatch deletes the file instead.
                if (fi.Exists)
                {
                    if (fi.Length == fileSize)
                    {
                        bool bdoCheckMD5 = false;
                        if (!StringUtils.IsNullOrWhiteSpace(md5))
                        {
                            string localMD5 = HashHelper.ComputeFileMD5(DestFileName);
                            bdoCheckMD5 = string.Equals(localMD5, md5, StringComparison.CurrentCultureIgnoreCase);
                        }

                        if (StringUtils.IsNullOrWhiteSpace(md5) || bdoCheckMD5)
                        {
                            return false;
                        }
                        FileUtils.SafeDeleteFile(DestFileName);
                    }
                    else 
                    {
                        FileUtils.SafeDeleteFile(DestFileName);
                    }
                }

                // On failure this call has already completed the task as failed with reason
                // InvalidDisk.
                bInit = CheckAndCreateFileDirectory(DestFileName);
                if (bInit)
                {
                    //如果临时文件存在
                    //如果临时文件存在，但文件大小不匹配
                    fi = new FileInfo(tempDestFileName);
                    // A temp file of the wrong size starts over with parts reset. One of the right
                    // size whose MD5 matches is renamed and finished here. One of the right size
                    // with no MD5 keeps the loaded parts, so the download resumes; no temp file at
                    // all resets the parts.
                    if (fi.Exists)
                    {
                        if (fi.Length != fileSize)
                        {
                            partialManager.Reset();
                            FileUtils.SafeDeleteFile(tempDestFileName);
                        }
                        else if (!StringUtils.IsNullOrWhiteSpace(md5))
                        {
                            string fileMD5 = HashHelper.ComputeFileMD5(tempDestFileName);
                            if (string.Equals(fileMD5, md5, StringComparison.CurrentCultureIgnoreCase))
                            {
                                File.Move(tempDestFileName, DestFileName);//临时文件改名
                                FireCompleted(true);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        partialManager.Reset();
                    }

                    //检查硬盘空间
                    bInit = CheckDiskSpace();
                }

  
            }
            catch (Exception ex)
            {
                // Exceptions are only traced; Init then returns whatever bInit held at that
                // moment.
                Trace.WriteLine(ex, "DownloaderTask.Init()");
            }
            return bInit;
        }

        /// <summary>
        /// Uses a HEAD request so no body is transferred. ContentLength is -1 when the server sends
        /// no length. On any error the step becomes Error with code 10002 and fileSize keeps its
        /// old value.
        /// </summary>
        void GetFileSize(string sourceUrl)
        {
            TaskStep = DownloadTaskStep.Request;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sourceUrl);
            request.Method = "HEAD";
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                fileSize = response.ContentLength;
                partialManager.FileSize = fileSize;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex, "DownloaderTask.GetFileSize()");
                TaskStep = DownloadTaskStep.Error;
                ErrorText = ex.Message;
                ErrorCode = 10002;
            }
            finally
            {
                // Closing the response and aborting the request frees the connection even after an
                // error.
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
        }


        //检查硬盘空间，硬盘空间不能小于指定的硬盘空间
        private bool CheckDiskSpace()
        {
            try
            {
                string root = Path.GetPathRoot(destFileName);
                DriveInfo di = new DriveInfo(root);
                if (fileSize > 0)
                {
                    if (di.AvailableFreeSpace < fileSize)
                    {
                        errorReason = DownloadErrorReason.NoEnoughSpace;
                        // A failed task is not finished by OnWork, so a partial temp file stays one.
                        IsSuccess = false;
                        return false;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }
        //检查目标文件目录是否存在，不存在则创建文件目录
        bool CheckAndCreateFileDirectory(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            bool bSuccess = fi.Directory.Exists;
            if (bSuccess == false)
            {
                //目录不存在，并且不是根目录
                if (fi.Directory.Root.Exists && (!fi.Directory.Equals(fi.Directory.Root)))
                {
                    fi.Directory.Create();
                    bSuccess = true;
                }
                else
                {
                    errorReason = DownloadErrorReason.InvalidDisk;
                    DoComplete(false);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Rewinds the part pointer and resets the base task, then resets the wait handle before
        /// Start so waiters block for the new run.
        /// </summary>
        public void Restart()
        {
            partialManager.CurrentPartial = 0;
            Reset();
            AsyncWaitHandle.Reset();
            Start();
        }

        /// <summary>
        /// ErrorCode comes from the exception's hash code, so it differs between runs and only
        /// ErrorText describes the error.
        /// </summary>
        private void Fail(Exception ex)
        {
            IsSuccess = false;
            Error = ex;
            ErrorCode = ex.GetHashCode();
            ErrorText = ex.Message;
        }


        /// <summary>
        /// Keys must match those written by Save; missing values fall back to empty, zero, Unknown
        /// or None. The size is read from "TotalLength", ElapseTime is parsed as invariant-culture
        /// milliseconds, and DestFileName is set through its property so the temp path is rebuilt.
        /// </summary>
        protected virtual void Load(IProductionStoreNode node)
        {
            name = node.GetValue("Name", string.Empty);
            folder = node.GetValue("Folder", string.Empty);
            inputFileName=node.GetValue("InputFileName", string.Empty);
            fileName = node.GetValue("OriginFileName", string.Empty);
            sourceUrl = node.GetValue("SourceUrl", string.Empty);
            taskType = EnumUtils.ToEnum<DownloadTaskType>(node.GetValue("TaskType", null), DownloadTaskType.Unknown);
            taskStep = EnumUtils.ToEnum<DownloadTaskStep>(node.GetValue("TaskStep", null), DownloadTaskStep.None);
            DestFileName = node.GetValue("DestFileName", string.Empty);
            fileSize = Convert.ToInt64(node.GetValue("TotalLength", 0));
            downloadedLength = Convert.ToInt64(node.GetValue("DownloadedLength", 0));
            startTime = DateTimeUtils.DateTimeFromString(node.GetValue("StartTime", string.Empty), DateTime.MinValue);
            elapseTime = TimeSpan.FromMilliseconds(Convert.ToDouble(node.GetValue("ElapseTime", "0"), System.Globalization.CultureInfo.InvariantCulture));
            errorReason = EnumUtils.ToEnum<DownloadErrorReason>(node.GetValue("ErrorReason", null), DownloadErrorReason.Unknown);
            md5 = node.GetValue("MD5", string.Empty);
            partialManager = new PartialManager(fileSize);
            partialManager.Load(node);
        }

        /// <summary>
        /// Writes the persistent state; pageUrl, id and speed are not included.
        /// </summary>
        internal virtual void Save(IProductionStoreNode node)
        {
            node.SetValue("Name", name);
			node.SetValue("Folder", folder);
			node.SetValue("SourceUrl", sourceUrl);
            node.SetValue("TaskType", taskType.ToString());
            node.SetValue("TaskStep", taskStep.ToString());
            node.SetValue("InputFileName", inputFileName);
            node.SetValue("OriginFileName", fileName);
			node.SetValue("DestFileName", destFileName);
			node.SetValue("TotalLength", fileSize);
			node.SetValue("DownloadedLength", downloadedLength);
			node.SetValue("StartTime", DateTimeUtils.ToWasString(startTime));
			node.SetValue("ElapseTime", elapseTime.TotalMilliseconds);
            node.SetValue("ErrorReason", errorReason.ToString());
            node.SetValue("MD5", md5);
            partialManager.Save(node);
        }


        /// <summary>
        /// Adds the running time, then cancels every part task. It loops over a copy of the list
        /// because a cancelled task can run DownloadCompleted on this thread, and lock is
        /// re-entrant, so that call can remove the task from tasks.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            if (downloadStartTime != DateTime.MinValue)
            {
                elapseTime += (DateTime.Now - downloadStartTime);
            }
            lock (sync)
            {
                if (tasks != null)
                {
                    foreach (HttpDownloadTask task in tasks.ToArray())
                    {
                        task.Cancel();
                    }
                }


            }
            base.OnCanceling(e);
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            // The step becomes Complete on success, Canceled for a cancel, otherwise Error.
            TaskStep = IsSuccess ? DownloadTaskStep.Complete : e.Status == TaskCompletedStatus.Cancelled ? DownloadTaskStep.Canceled : DownloadTaskStep.Error;
            Trace.WriteLine(string.Format("{0} {1} {2}, Speed: {3} K/S, Total: {4} K",
               sourceUrl, e.Status == TaskCompletedStatus.Success, e.ErrorText, Speed, TotalLength / 1024),
               "DownloaderTask.OnCompleted");
            State = AsyncTaskState.End;
            base.OnCompleted(e);
            // Deletion and removal from the owner's list run only after base.OnCompleted, so a
            // running task that Remove asked to delete loses its files once it has stopped.
            if (deleteFile)
            {
                DeleteFile();
            }
            if (isRemoved && owner.Tasks.Contains(this))
            {
                owner.Tasks.Remove(this);
            }
        }

        /// <summary>
        /// Deletes the temp file, then the destination, and returns only the result for the
        /// destination.
        /// </summary>
        private bool DeleteFile()
        {
            FileUtils.SafeDeleteFile(tempDestFileName);
            return FileUtils.SafeDeleteFile(destFileName);
        }

        #region IDownloadTask 成员

        public string Folder
        {
            get { return folder; }
        }

        public string InputFileName
        {
            get
            {
                return inputFileName;
            }
        }

        public int Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public DownloadTaskType TaskType
        {
            get { return taskType; }
        }

        public DownloadTaskStep TaskStep
        {
            get
            {
                return taskStep;
            }
            set
            {
                // StepChanged fires only when the value actually changes.
                if (value != taskStep)
                {
                    taskStep = value;
                    OnStepChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler InfoChanged;

		protected void OnInfoChanged(object sender, EventArgs e)
		{
			var handler = InfoChanged;
			if (handler != null) handler(sender, e);
		}

        // this is a special case: DownloadTask cannot inherits IAsyncTask::IAsyncTaskEvents::StepChanged
        public event EventHandler StepChanged;

		protected void OnStepChanged(object sender, EventArgs e)
		{
			var handler = StepChanged;
			if (handler != null) handler(sender, e);
		}

        public DownloadErrorReason ErrorReason
        {
            get { return errorReason; }
        }

        public bool IsRemoved
        {
            get { return isRemoved; }
        }
        /// <summary>
        /// Can only be called once. The task leaves the owner's list at once when it had already
        /// ended, succeeded or had no parts done; a running task leaves it in OnCompleted, once it
        /// has stopped. The files of a running task are deleted by OnCompleted, those of an ended
        /// task here.
        /// </summary>
        public bool Remove(bool deleteFile)
        {
            if (!isRemoved)
            {
                this.deleteFile = deleteFile;
                isRemoved = true;
                // Read before Cancel, so it tells whether the task had ended at the time of the
                // call.
                bool ended = State == AsyncTaskState.End;
                Cancel();
                if ((ended || IsSuccess || partialManager.DownloadedCount == 0) && owner.Tasks.Contains(this))
                {
                    owner.Tasks.Remove(this);
                }
                if (ended && deleteFile)
                {
                    DeleteFile();
                }

                return true;
            }
            return false;
        }

        #endregion

        #region IDownloadFileTask 成员

        public string SourceUrl
        {
            get { return sourceUrl; }
        }
        /// <summary>
        /// The setter always rebuilds the temp path from the new value, keeping the two paths
        /// paired.
        /// </summary>
        public string DestFileName
        {
            get
            {
                return destFileName;
            }
            set
            {
                destFileName = value;
                this.tempDestFileName = destFileName + DownloadTempExtension;
            }
        }

        public long TotalLength
        {
            get { return fileSize; }
        }

        public long DownloadedLength
        {
            get { return downloadedLength; }
        }

        public int Speed
        {
            get { return speed; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
        }

        public TimeSpan ElapsedTime
        {
            get { return elapseTime; }
        }

        public TimeSpan RemainingTime
        {
            get { return TimeSpan.Zero; }
        }

        #endregion
    }
}
