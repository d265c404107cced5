/*
 * Downloads one URL into a folder as an asynchronous task, writing into a temp file beside the
 * destination and moving it into place only when the transfer succeeds. OnWork calls HttpDownload.
 * For HTTP sources that gets a response from SendRequest, which sets the headers, adds a Range for
 * resuming, follows a 302, rejects HTML and reads a Content-Disposition name. HttpDownload then
 * picks the path with GenerateDestFileName, applies the skip rules and hands the body to Download.
 * downloadedLength and totalLength persist across runs of the same task, which is how a restarted
 * task resumes, and elapsed time accumulates the same way. Most failures go through Failed rather
 * than exceptions, so later steps test IsSuccess and IsCancelled.
 */
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using System;
using System.Diagnostics;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// Depends on the base task for state, progress events and completion: DoComplete, Cancel,
    /// OnProgress, IsSuccess and IsCancelled all come from there.
    /// </summary>
    public class DownloadFileTask : AsyncTask, IDownloadFileTask
    {
        private const string HttpContentDisposition = "Content-Disposition";
        private const string ContentDispositionFileName = "filename=";
        private string sourceUrl;
        private string pageUrl;
        private string userAgent;
        private string cookie = string.Empty;
        /// <summary>
        /// Starts as the constructor's name and is replaced when the server sends a
        /// Content-Disposition file name; GenerateDestFileName builds the final path from it.
        /// </summary>
        private string originFileName;
        /// <summary>
        /// Stored without the leading dot, e.g. "zip" for "a.zip"; GenerateDestFileName puts the
        /// dot back.
        /// </summary>
        private string fileExtension;
        private string destFileName;
        /// <summary>
        /// Always the destination path plus DownloadTempExtension, kept in step by the DestFileName
        /// setter; bytes go here first and are moved to the destination only after a successful
        /// transfer.
        /// </summary>
        private string tempDestFileName;
        private string folderPath;

        /// <summary>
        /// Full file size in bytes, where zero or less means not yet known; it survives between
        /// runs so a restarted task can request only the remaining range.
        /// </summary>
        private long totalLength;
        /// <summary>
        /// Bytes already in the temp file, counted from its start; SendRequest uses it as the start
        /// of the Range header and Download uses it as the write position.
        /// </summary>
        private long downloadedLength;
        private DownloadFileExistBehavior existBehavior;

        /// <summary>
        /// Minimum milliseconds, measured with Environment.TickCount, between progress reports
        /// while reading.
        /// </summary>
        private int reportProgressInterval = 200;
        private DateTime startTime;
        /// <summary>
        /// Set when a transfer begins and reset to DateTime.MinValue by OnWork afterwards, so
        /// MinValue means no transfer is running.
        /// </summary>
        private DateTime downloadStartTime;
        /// <summary>
        /// Transfer time summed over finished runs; the run in progress is added only by
        /// RemainingTime and OnWork.
        /// </summary>
        private TimeSpan elapseTime;
        /// <summary>
        /// Bytes per second measured over the last reporting interval.
        /// </summary>
        private int downloadspeed;
        /// <summary>
        /// Held only while a request or response is open, so OnCanceling can abort it.
        /// </summary>
        private WebRequest downloadRequest = null;
        private WebResponse downloadResponse = null;
        /// <summary>
        /// Turns false when the size-and-time check finds that the destination already matches the
        /// server's file.
        /// </summary>
        private bool isChange = true;

        /// <summary>
        /// Replaces invalid characters in the given name with '_'. When that leaves nothing, the
        /// name is the unescaped last URL segment, e.g. path /dir/a%20b.zip gives "a b.zip". A
        /// sourceUrl that is not an absolute URI makes new Uri throw out of the constructor. The
        /// destination is set only when a name was found; otherwise DestFileName and its temp name
        /// stay null until GenerateDestFileName runs.
        /// </summary>
        public DownloadFileTask(string folderPath, string fileName, string sourceUrl, string pageUrl, DownloadFileExistBehavior existBehavior, object userState)
        {
            this.folderPath = folderPath;
            this.sourceUrl = sourceUrl;
            this.pageUrl = pageUrl;
            this.existBehavior = existBehavior;
            this.userState = userState;
            startTime = DateTime.Now;
            fileName = PathUtils.ReplaceFileNameInvalidChars(fileName, '_');
            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(sourceUrl))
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
            this.originFileName = fileName;
            if(!string.IsNullOrEmpty(originFileName))
            {
                // Content-Disposition may later replace this extension.
                this.fileExtension = Path.GetExtension(originFileName).TrimStart(new char[]{'.'});
                this.DestFileName = Path.Combine(folderPath, originFileName);
            }
            
            userAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0;)";
            elapseTime = TimeSpan.Zero;
        }

        protected override bool OnWork(object workUserState)
        {
            // startTime already holds the construction time, so this only fills it if it was
            // cleared.
            if (startTime == DateTime.MinValue)
            {
                startTime = DateTime.Now;
            }
            // Runs one whole transfer synchronously; the time since downloadStartTime is then
            // added to elapseTime, and the reset stops RemainingTime from counting this run twice.
            HttpDownload(this.sourceUrl);
            if (downloadStartTime != DateTime.MinValue)
            {
                elapseTime += DateTime.Now - downloadStartTime ;
                downloadStartTime = DateTime.MinValue;
            }
            return base.OnWork(workUserState);
        }

        /// <summary>
        /// Aborting the pending request ends a blocked GetResponse, and closing the response ends
        /// the stream the Download loop reads, so cancelling does not wait for the network.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            if (downloadRequest != null)
            {
                downloadRequest.Abort();
            }
            if (downloadResponse != null)
            {
                downloadResponse.Close();
            }
            base.OnCanceling(e);
        }

        public string SourceUrl
        {
            get
            {
                return sourceUrl;
            }
        }

        public string DestFileName
        {
            get
            {
                return destFileName;
            }
            set
            {
                destFileName = value;
                // For example "C:\d\a.zip" gives the temp name "C:\d\a.zip.wafdl".
                tempDestFileName = destFileName + DownloadTempExtension;
            }
        }

        public long TotalLength
        {
            get
            {
                return totalLength;
            }
            private set
            {
                if (value != totalLength)
                {
                    totalLength = value;
                }
            }
        }

        public long DownloadedLength
        {
            get
            {
                return downloadedLength;
            }
        }

        public bool Start()
        {
            // A task in the End state goes through the base Reset before the base Start.
            if (State == AsyncTaskState.End)
            {
                Reset();
            }
            return base.Start();
        }

        public int Speed
        {
            get
            {
                return downloadspeed;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                return elapseTime;
            }
        }

        public bool IsChange
        {
            get
            {
                return isChange;
            }
        }

        /// <summary>
        /// Divides the bytes left by the average rate so far, counting the run in progress.
        /// Example: 2,000,000 of 10,000,000 bytes after 10 s is 200,000 B/s, and 8,000,000 /
        /// 200,000 gives 40 s. With no time elapsed the rate is infinite and the result is zero. A
        /// rate so low that the seconds exceed TimeSpan's range throws OverflowException, which is
        /// also reported as zero. While either length is unknown the result is zero.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                TimeSpan totalTime;
                double estimatedTime;
                TimeSpan remainingTimeSpan;
                if (downloadedLength > 0 && totalLength > 0)
                {
                    totalTime = elapseTime;
                    if (downloadStartTime != DateTime.MinValue)
                    {
                        totalTime += (DateTime.Now.Subtract(downloadStartTime));
                    }
                    estimatedTime = totalTime.TotalSeconds;
                    try
                    {
                        remainingTimeSpan = TimeSpan.FromSeconds((totalLength - downloadedLength) / (downloadedLength / estimatedTime));
                    }
                    catch (OverflowException)
                    {
                        remainingTimeSpan = TimeSpan.Zero;
                    }

                }
                else
                {
                    return TimeSpan.Zero;
                }
                return remainingTimeSpan;
            }
        }

        /// <summary>
        /// Ends the task as unsuccessful through the base DoComplete; it is public, and within one
        /// run it can be reached more than once, e.g. from SendRequest and again from HttpDownload.
        /// </summary>
        public void Failed()
        {
            DoComplete(false);
        }
        public void Failed(Exception ex)
        {
            DoComplete(false, ex);
        }

        /// <summary>
        /// Hook called when the destination already exists under ExistSkip; the download still goes
        /// ahead after it.
        /// </summary>
        protected virtual void OnGotFile()
        {
        }
        /// <summary>
        /// Drives one run. For HTTP, SendRequest returns a response, or null when it failed or
        /// nothing is left; then the final path is chosen, the skip check runs and Download writes
        /// the body. Other URL schemes go straight to Download with no range or skip handling. An
        /// empty sourceUrl, as left by a permanent HTTP error, makes the run do nothing.
        /// </summary>
        private void HttpDownload(string sourceUrl)
        {
            bool fileExist = existBehavior == DownloadFileExistBehavior.ExistSkip && File.Exists(destFileName);
            if (fileExist)
            {
                OnGotFile();
            }
            if (!string.IsNullOrEmpty(sourceUrl))
            {
                WebRequest request = WebRequest.Create(sourceUrl);
                if (request is HttpWebRequest)
                {
                    HttpWebResponse response = SendRequest((HttpWebRequest)request);
                    if (response != null)
                    {
                        downloadResponse = response;
                        try
                        {
                            downloadStartTime = DateTime.Now;
                            // Called after SendRequest so that a Content-Disposition name is used;
                            // this local hides the field of the same name, which the call also
                            // sets.
                            string destFileName = GenerateDestFileName();
                            // The creation time can equal Last-Modified because Download stamps
                            // the temp file with it before moving it into place, so an unchanged
                            // server file of the same length is not fetched again.
                            if (existBehavior == DownloadFileExistBehavior.TimeSizeMatchSkip || existBehavior == DownloadFileExistBehavior.ExistSkip)
                            {
                                if (!string.IsNullOrEmpty(destFileName) && File.Exists(destFileName))
                                {
                                    FileInfo fileInfo = new FileInfo(destFileName);
                                    System.DateTime fileCreationTime = fileInfo.CreationTime;
                                    if (fileCreationTime == response.LastModified && response.ContentLength == fileInfo.Length)
                                    {
                                        isChange = false;
                                        return;
                                    }
                                }
                            }
                            if (CheckAndCreateFileDirectory(destFileName))
                            {
                                // 206 means the server honoured the Range header, so writing
                                // continues after the bytes already in the temp file.
                                bool isResume = response.StatusCode == HttpStatusCode.PartialContent;
                                Download(response, destFileName, isResume);

                            }

                        }
                        finally
                        {
                            // The response is closed even when the skip check returns early.
                            response.Close();
                            downloadResponse = null;
                        }
                    }
                    else
                    {
                        // A null response is not a failure when SendRequest found nothing left
                        // (downloadedLength equal to a known totalLength) or when the file exists
                        // under ExistSkip; otherwise the run fails, possibly after SendRequest
                        // already called Failed.
                        if (!fileExist && (downloadedLength < totalLength || totalLength <= 0))
                        {
                            Failed();
                            return;
                        }
                    }

                }
                else
                {
                    // Non-HTTP requests get no timeout, headers or range, and exceptions from
                    // GetResponse here are not caught, so they leave through OnWork.
                    WebResponse response = GetResponse(request);

                    try
                    {
                        string destFileName = GenerateDestFileName();
                        if (CheckAndCreateFileDirectory(destFileName))
                        {
                            Download(response, destFileName, false);
                        }
                    }
                    finally
                    {
                        downloadResponse = null;
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Used to follow a redirect: builds a fresh request for the Location URL, which must give
        /// an HttpWebRequest for the cast to succeed.
        /// </summary>
        protected HttpWebResponse SendRequest(string url)
        {
            WebRequest request = WebRequest.Create(url);
            return SendRequest((HttpWebRequest)request);
        }
        /// <summary>
        /// Sends a GET and returns the response only when its body should be written; on failure it
        /// calls Failed and returns null. When the download is already complete (downloadedLength
        /// equals a known totalLength), it returns null without sending anything.
        /// </summary>
        protected HttpWebResponse SendRequest(HttpWebRequest request)
        {
            HttpWebResponse response = null;
            if (downloadedLength == totalLength && totalLength > 0)
            {
                return response;
            }
            // Progress beyond the known size is discarded, including any progress while the size
            // is unknown (zero), and the file is fetched from the start.
            if (downloadedLength > totalLength)
            {
                downloadedLength = 0;
            }
            try
            {
                request.Timeout = 10000;
                request.Method = "GET";
                request.KeepAlive = false;

                if (!string.IsNullOrEmpty(userAgent))
                {
                    request.UserAgent = userAgent;
                }
                if (!string.IsNullOrEmpty(pageUrl))
                {
                    request.Referer = Uri.EscapeUriString(pageUrl);
                }
                else
                {
                    request.Referer = request.RequestUri.GetLeftPart(UriPartial.Path);
                }

                if (!string.IsNullOrEmpty(cookie))
                {
                    request.Headers.Add(HttpRequestHeader.Cookie, cookie);
                }
                // Example: 4,096 of 10,000 bytes done gives AddRange(4096, 10000). This AddRange
                // takes int, so sizes above Int32.MaxValue get no range, and their progress
                // restarts at zero.
                if (downloadedLength > 0 && totalLength > 0)
                {
                    if (totalLength > Int32.MaxValue)
                    {
                        downloadedLength = 0;
                    }
                    else
                    {
                        request.AddRange((int)downloadedLength, (int)totalLength);
                    }
                }
                downloadRequest = request;
                response = (HttpWebResponse)GetResponse(request);
                // A response whose content type is HTML is not saved; the task fails instead.
                if (IsSuccess && response.ContentType != null && response.ContentType.Contains("text/html"))
                {
                    Failed();
                    response.Close();
                    response = null;
                    return null;
                }
                // May replace originFileName and fileExtension before HttpDownload calls
                // GenerateDestFileName.
                GetDispostionAttachmentFileName(response);
                // From here cancelling relies on downloadResponse, which HttpDownload sets from
                // the returned response.
                downloadRequest = null;
                long contentLength = response.ContentLength;
                if (contentLength > 0)
                {
                    // Content-Length sets the total only on a fresh start or while the total is
                    // unknown, because on a 206 it counts just the remaining bytes. Example: with
                    // a total of 10,000 and 4,096 done, a 206 with Content-Length 5,904 leaves the
                    // total at 10,000.
                    if (downloadedLength == 0 || totalLength == 0)
                    {
                        TotalLength = contentLength;
                    }
                }
                switch (response.StatusCode)
                {

                    case HttpStatusCode.OK: //200
                        // A 200 carries the whole body even when a range was asked for, so
                        // progress restarts and Download opens the temp file with FileMode.Create.
                        downloadedLength = 0;
                        break;
                    case HttpStatusCode.Found: //302
                        // The new call repeats the length checks and headers, and its result is
                        // returned as this call's result.
                        string sourceUrl = response.GetResponseHeader("Location");
                        response.Close();
                        return this.SendRequest(sourceUrl);

                    case HttpStatusCode.PartialContent:
                        break;


                    default:
                        // Any other status ends the task, with the server's status description as
                        // the error text.
                        this.ErrorText = response.StatusDescription;
                        Failed();
                        response.Close();
                        response = null;
                        break;
                }

            }
            catch (WebException wex)
            {
                // Error statuses arrive as WebException, which carries the response when the
                // server sent one. sourceUrl here is the field, so the log shows the task's
                // original URL even after a redirect.
                Loger.WriteLine("SendRequest Errror, Url = " + sourceUrl, LogLevel.Error);
                downloadRequest = null;
                response = (HttpWebResponse)wex.Response;
                if (response != null)
                {
                    this.ErrorText = wex.Message;
                    // For 403, 404, 410 and 503, progress is cleared and the source URL emptied,
                    // so later runs of this task send no request; other error statuses keep both
                    // for another run.
                    if (response.StatusCode == HttpStatusCode.Forbidden ||
                        response.StatusCode == HttpStatusCode.NotFound ||
                        response.StatusCode == HttpStatusCode.Gone ||
                        response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        downloadedLength = 0;
                        sourceUrl = string.Empty;
                        this.Failed(wex);
                    }
                    else
                    {
                        this.Failed(wex);
                    }

                }
                // After any WebException the method returns null, so HttpDownload writes nothing.
                response = null;
            }
            catch (Exception ex)
            {
                downloadRequest = null;
                Loger.Write("SendRequest Error: ", ex);
                this.Failed(ex);
            }
            finally
            {
                downloadRequest = null;
            }
            return response;
        }

        /// <summary>
        /// Virtual so a subclass can change how the response is obtained; both the HTTP and
        /// non-HTTP paths use it.
        /// </summary>
        protected virtual WebResponse GetResponse(WebRequest request)
        {
            WebResponse response = request.GetResponse();

            return response;
        }


        /// <summary>
        /// Copies the body into destStream in 4,096-byte reads, updating downloadedLength and
        /// reporting progress with speed every reportProgressInterval milliseconds or at 100%.
        /// Percentages use the response's Content-Length on a fresh download with a known size, and
        /// totalLength otherwise. When that is zero, 20 MiB (20,971,520 bytes) is used, so
        /// 10,485,760 bytes read shows 50%.
        /// </summary>
        private void Download(WebResponse response, Stream destStream, bool isResume)
        {
            using (Stream sourceStream = response.GetResponseStream())
            {
                long contentLength = response.ContentLength;
                if (!isResume && totalLength > 0)
                {
                    this.TotalLength = contentLength;
                }
                else
                {
                    contentLength = totalLength;
                }

                if (contentLength == 0)
                {
                    contentLength = 20 * 1024 * 1024;
                }
                // Counting starts at downloadedLength so a resumed transfer reports progress over
                // the whole file.
                long bytesReceived = downloadedLength;
                long bytesReceivedLast = bytesReceived;
                int streamTick = Environment.TickCount;

                int count;
                byte[] buffer = new byte[4096];

                do
                {
                    try
                    {

                        count = sourceStream.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException ioX)
                    {
                        // A read error ends the loop and fails the task; it is logged only when
                        // not cancelled, since cancelling closes the response under the read.
                        count = 0;
                        this.Failed();
                        if (!IsCancelled)
                        {
                            Loger.Write("Download Error: ", ioX);
                        }
                    }


                    if (count > 0)
                    {
                        destStream.Write(buffer, 0, count);


                        bytesReceived = bytesReceived += count;
                        downloadedLength = bytesReceived;
                        int tick = Environment.TickCount;
                        // Integer percentage of contentLength, e.g. 5,000,000 of 10,000,000 bytes
                        // gives 50.
                        int percentage = (int)(bytesReceived * 100 / contentLength);
                        if (contentLength <= 0)
                        {
                            if (percentage >= 50)
                            {
                                contentLength *= 2;
                            }
                        }

                        if (percentage == 100 || tick - streamTick >= reportProgressInterval)
                        {
                            if (tick - streamTick > 0)
                            {
                                // Bytes since the last report divided by the elapsed milliseconds
                                // and scaled to seconds: 409,600 bytes in 200 ms gives 2,048,000
                                // B/s.
                                downloadspeed = (int)((bytesReceived - bytesReceivedLast) * 1000 / (tick - streamTick));
                                bytesReceivedLast = bytesReceived;
                            }

                            CancelableProgressChangedEventArgs args = new CancelableProgressChangedEventArgs(percentage, this);
                            // The same args are raised again, with sleeps between, while a handler
                            // keeps Pause set. Setting Cancel cancels the task and leaves the
                            // wait, and a cancel from elsewhere ends it too.
                            do
                            {
                                OnProgress(args);
                                if (args.Cancel)
                                {
                                    Cancel();
                                    break;
                                }
                                if (IsCancelled)
                                {
                                    break;
                                }
                                if (args.Pause)
                                {
                                    Sleep(3);
                                }
                            } while (args.Pause);
                           
                            streamTick = tick;
                        }
                        tick = Environment.TickCount;
                    }
                }
                while (!IsCancelled && count > 0);
                if (IsSuccess)
                {
                    // When the size was never known, the bytes received become the total, and a
                    // final 100% report is raised.
                    if (totalLength <= 0)
                    {
                        this.TotalLength = downloadedLength;
                        OnProgress(new CancelableProgressChangedEventArgs(100, this));
                    }
                }

            }
        }

        /// <summary>
        /// Prepares the temp file, calls the stream overload, then moves the finished temp file to
        /// destFileName. A fresh download truncates the temp file with FileMode.Create. A resume
        /// opens the file and continues at downloadedLength, overwriting any bytes past that point.
        /// A known total that does not fit on the drive fails the run before any file is opened.
        /// </summary>
        private void Download(WebResponse response, string destFileName, bool isResume)
        {
            try
            {
                long contentLength = response.ContentLength;
                if (!isResume && contentLength > 0)
                {
                    this.TotalLength = contentLength;
                }
                if (totalLength > 0)
                {
                    if (!CheckDiskSpace())
                    {
                        Failed();
                        return;
                    }
                }
                FileMode mode;
                if (isResume)
                {
                    mode = FileMode.OpenOrCreate;
                }
                else
                {
                    mode = FileMode.Create;
                }
                using (FileStream destStream = new FileStream(tempDestFileName, mode))
                {
                    if (isResume)
                    {
                        // If the temp file is shorter than the recorded progress, progress is
                        // cleared and the run fails, so the next run starts from zero.
                        if (destStream.Length < downloadedLength)
                        {
                            downloadedLength = 0;
                            Failed();
                            return;
                        }
                        // Example: a 6,000-byte temp file with downloadedLength 4,096 is written
                        // from offset 4,096 on.
                        destStream.Position = downloadedLength;
                    }

                    Download(response, destStream, isResume);
                    HttpWebResponse hwr = response as HttpWebResponse;
                    if (hwr != null)
                    {
                        // Both times get Last-Modified so a later TimeSizeMatchSkip or ExistSkip
                        // check can recognise the file.
                        FileStreamHelper.SetCreationTime(destStream, hwr.LastModified);
                        FileStreamHelper.SetLastWriteTime(destStream, hwr.LastModified);
                    }
                }
                // The temp file replaces the destination only if the transfer finished and the old
                // file is absent or can be deleted. Otherwise the temp file stays.
                if (!IsCancelled && IsSuccess && (!File.Exists(destFileName) || FileUtils.SafeDeleteFile(destFileName)))
                {
                    File.Move(tempDestFileName, destFileName);
                }
            }
            catch (Exception ex)
            {
                if (!this.IsCancelled)
                {
                    // An exception after every byte has arrived does not fail the task; errors
                    // during cancelling are neither failed nor logged.
                    if (downloadedLength != totalLength)
                    {
                        Failed();
                    }
                    if (ex is IOException)
                    {
                        this.CheckDiskSpace();
                    }
                    Loger.Write("Download Error: ", ex);
                }
            }
        }

        private bool DeleteFile()
        {
            FileUtils.SafeDeleteFile(tempDestFileName);
            return FileUtils.SafeDeleteFile(destFileName);
        }


        /// <summary>
        /// Requires free space for the whole totalLength on the destination's drive, not just the
        /// remaining bytes; any exception while resolving the drive counts as too little space.
        /// </summary>
        private bool CheckDiskSpace()
        {
            try
            {
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(destFileName));
                if (totalLength > 0 && drive.AvailableFreeSpace < totalLength)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the destination folder exists or could be created.
        /// DirectoryInfo.Create also makes missing parent folders, but it runs only when the drive
        /// root exists and the folder is not the root itself. Otherwise Error becomes
        /// DriveNotFoundException and the task fails, e.g. for a drive letter that is not present.
        /// </summary>
        private bool CheckAndCreateFileDirectory(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            bool result = fileInfo.Directory.Exists;
            if (!result)
            {
                if (fileInfo.Directory.Root.Exists && !fileInfo.Directory.Equals(fileInfo.Directory.Root))
                {
                    fileInfo.Directory.Create();
                    result = true;
                }
                else
                {
                    this.Error = new DriveNotFoundException();
                    Failed();
                }
            }
            return result;
        }
        private const string DownloadTempExtension = ".wafdl";

        /// <summary>
        /// Builds the final path. The name is cut to 250 characters and invalid characters become
        /// spaces; a matching extension is removed and fileExtension added back; the path is
        /// shortened to 255 characters; under Rename a free numbered name is picked. Example:
        /// "report.pdf" with fileExtension "pdf" gives folder\report.pdf.
        /// </summary>
        private string GenerateDestFileName()
        {
            string fileName = originFileName;
            char[] invalidChars = Path.GetInvalidFileNameChars();
            int length = Math.Min(250, fileName.Length);
            StringBuilder sb = new StringBuilder(length);
            char c;
            for (int i = 0; i < length; i++)
            {
                c = fileName[i];
                if (StringUtils.CharInArray(c, invalidChars))
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(c);
                }
            }
            fileName = sb.ToString();
            string fileExtension = this.fileExtension;
            if (!string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = '.' + fileExtension;
            }
            else
            {
                fileExtension = Path.GetExtension(fileName);
            }
            if (fileName.EndsWith(fileExtension, StringComparison.CurrentCultureIgnoreCase))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }
            string folderPath = this.folderPath;
            string filePath = Path.Combine(folderPath, fileName + fileExtension);
            if (filePath.Length > 255)
            {
                // Leaves room for the extension and for the separator Path.Combine adds: a
                // 100-character folder with ".zip" allows 150 name characters.
                int maxNameLength = 255 - fileExtension.Length - 1 - folderPath.Length;
                fileName = fileName.Substring(0, maxNameLength);
                filePath = Path.Combine(folderPath, Path.ChangeExtension(fileName, fileExtension));
            }
            if (this.existBehavior == DownloadFileExistBehavior.Rename)
            {
                int index = 1;
                // Numbering happens only before any bytes arrive, so a resumed download keeps
                // writing to the path it started with. If "a.zip" is taken, the result is
                // "a(1).zip", then "a(2).zip".
                if (downloadedLength == 0)
                {
                    while (File.Exists(filePath))
                    {
                        filePath = Path.Combine(folderPath, string.Format("{0}({1}){2}", fileName, index, fileExtension));
                        index++;

                    }
                }
            }
            // Assigning the property also sets the temp name, which Download writes to.
            this.DestFileName = filePath;
            return destFileName;
        }

        /// <summary>
        /// If any header character is above 255, the text is used as it is. Otherwise each
        /// character is taken as one byte and decoded twice: first with the response's character
        /// set or UTF-8, then with Encoding.Default, or UTF-8 when the first was Default. The first
        /// decoding wins unless it contains U+FFFD or '?' and the second has no '?'.
        /// </summary>
        private void GetDispostionAttachmentFileName(HttpWebResponse response)
        {
            string contentDisposition = response.GetResponseHeader(HttpContentDisposition);
            if (!string.IsNullOrEmpty(contentDisposition))
            {


                Trace.WriteLine("Content-Disposition:" + BitConverter.ToString(Encoding.Unicode.GetBytes(contentDisposition), 0));
                bool chineseChar = false;
                byte[] bytes = new byte[contentDisposition.Length];
                for (int i = 0; i < contentDisposition.Length; i++)
                {
                    char c = contentDisposition[i];
                    if (c < 256)
                    {
                        bytes[i] = (byte)contentDisposition[i];
                    }
                    else
                    {
                        chineseChar = true;
                    }
                }
                string dispostion;
                if (chineseChar)
                {
                    dispostion = contentDisposition;
                }
                else
                {

                    Encoding encoding = Encoding.UTF8;
                    string charSet = string.Empty;
                    if (string.IsNullOrEmpty(charSet) && !string.IsNullOrEmpty(response.CharacterSet))
                    {
                        charSet = response.CharacterSet;
                    }
                    if (!string.IsNullOrEmpty(charSet))
                    {
                        try
                        {
                            encoding = Encoding.GetEncoding(charSet);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    string dispostionUTF8 = encoding.GetString(bytes);
                    Encoding encoding2 = Encoding.Default;
                    if (encoding.Equals(Encoding.Default))
                    {
                        encoding2 = Encoding.UTF8;
                    }
                    string dispostion2 = encoding2.GetString(bytes);
                    // When the second decoding gives back the raw text unchanged, GB2312 is tried
                    // and kept if it yields no '?'; the empty catch keeps the earlier text if
                    // GB2312 is unavailable.
                    if (dispostion2.Equals(contentDisposition))
                    {
                        try
                        {
                            Encoding encodingGB2312 = Encoding.GetEncoding("GB2312");
                            if (!encoding2.Equals(encodingGB2312))
                            {
                                string dispostionGB2312 = encodingGB2312.GetString(bytes);
                                if (dispostionGB2312.IndexOf('?') < 0)
                                {
                                    dispostion2 = dispostionGB2312;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    Trace.WriteLine(string.Format("Content-Disposition({0}):", encoding.WebName) + dispostionUTF8);
                    Trace.WriteLine(string.Format("Content-Disposition({0}):", encoding2.WebName) + dispostion2);
                    if (dispostionUTF8.IndexOf('\uFFFD') >= 0 ||
                        dispostionUTF8.IndexOf('?') >= 0)
                    {
                        if (dispostion2.IndexOf('?') < 0)
                        {
                            dispostion = dispostion2;
                        }
                        else
                        {
                            dispostion = dispostionUTF8;
                        }

                    }
                    else
                    {
                        dispostion = dispostionUTF8;
                    }
                }

                // Takes the first non-empty filename= parameter; filename*= parts do not match the
                // prefix and are ignored. The substring skips one character past the prefix in the
                // untrimmed part, so ' filename="a.zip"' after a ';' yields "a.zip" once the
                // quotes are trimmed.
                string[] disps = dispostion.Split(new char[] { ';' });
                foreach (string disp in disps)
                {
                    if (disp.Trim().StartsWith(ContentDispositionFileName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string attachmentFileName = disp.Substring(ContentDispositionFileName.Length + 1).Trim(new char[] { '"' }).Trim();
                        if (!string.IsNullOrEmpty(attachmentFileName))
                        {
                            string extension = Path.GetExtension(attachmentFileName).TrimStart(new char[] { '.' });
                            if (!string.IsNullOrEmpty(extension))
                            {
                                // A name with no extension keeps the earlier fileExtension.
                                fileExtension = extension;
                            }

                            originFileName = attachmentFileName;
                            return;
                        }
                    }
                }
            }
        }

    }
}
