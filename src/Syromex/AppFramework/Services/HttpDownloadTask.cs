/*
 * Downloads one file over HTTP in byte-range parts that several tasks can fetch at once.
 * PartialManager is shared by those tasks: each HttpDownloadTask takes its range from NextPartial
 * when it is constructed, and Downloaded, Load and Save track which parts are finished. OnWork
 * tries the hosts given by DownloadHost in turn, sends a ranged GET, and writes the body into the
 * shared file at the part's offset. If the server answers 200 instead of 206, the manager is
 * switched to a single whole-file part, and only one task downloads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Common;
using System.IO;
using Syromex.AppFramework.COM;
using System.Diagnostics;
using System.Text;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Hands out inclusive byte ranges by 1-based part number and records finished parts; sync
    /// guards the cursor and the list across tasks.
    /// </summary>
    internal class PartialManager {
        /// <summary>
        /// Default part length is 512 KiB; Load can replace it with a stored value.
        /// </summary>
        private int partialSize = 512 * 1024;
        /// <summary>
        /// Part numbers reported through Downloaded or restored by Load; duplicates are not
        /// filtered.
        /// </summary>
        private List<int> downloadedPartial;
        private long fileSize;
        private int totalPartials;
        private int currentPartial;
        private object sync = new Object();
        private bool hasThreadDownload;

        public PartialManager(long fileSize) {
            this.fileSize = fileSize;
            // Ceiling division: a fileSize of 1,200,000 gives (1,200,000 + 524,287) / 524,288 = 3
            // parts.
            this.totalPartials = (int)((fileSize + partialSize - 1) / partialSize);
            this.downloadedPartial = new List<int>();
        }

        /// <summary>
        /// Clears the cursor, the finished list and the whole-file claim, but keeps partialSize and
        /// totalPartials.
        /// </summary>
        public void Reset()
        {
            hasThreadDownload = false;
            this.currentPartial = 0;
            this.downloadedPartial.Clear();
        }

        /// <summary>
        /// Advances the shared cursor to the next part not yet downloaded and returns its range as
        /// X = first byte and Y = last byte, both inclusive.
        /// </summary>
        public Point NextPartial() {
            Point returnValue = new Point();
            lock (sync) {
                // Part 1 is special-cased so that it starts at byte 0: it covers 0 to PartialSize,
                // and each part n after it covers partialSize*(n-1)+1 to partialSize*n.
                if (currentPartial == 0) {
                    currentPartial++;
                    if (!downloadedPartial.Contains(currentPartial)) {
                        return new Point(0, this.PartialSize);
                    }
                }

                // Skips finished parts; if none remain, the loop leaves currentPartial at
                // totalPartials + 1. HasPartial reports beforehand whether an unfinished part is
                // still ahead of the cursor.
                while (++currentPartial <= totalPartials) {
                    if (!downloadedPartial.Contains(currentPartial)) { break; }
                }

                // For part 3 at 512 KiB this gives 1,048,577 to 1,572,864.
                returnValue = new Point(this.partialSize * (currentPartial - 1) + 1, this.partialSize * currentPartial);
            }
            return returnValue;
        }

        /// <summary>
        /// Called once a part is complete, so a later NextPartial or Save skips it.
        /// </summary>
        public void Downloaded(int partial) {
            lock (sync) {
                this.downloadedPartial.Add(partial);
            }
        }

        /// <summary>
        /// Restores the part size before the finished list, so totalPartials matches the stored
        /// size; entries that do not parse as ints are dropped.
        /// </summary>
        public void Load(IProductionStoreNode node)
        {
            lock (this.sync)
            {
                // Goes through the PartialSize setter, so a stored value of 1 or less turns the
                // file into one part of int.MaxValue bytes.
                this.PartialSize = int.Parse(node.GetValue("PartialSize", this.partialSize).ToString());
                string text = node.GetValue("DownloadedPartial", string.Empty);
                if (!StringUtils.IsNullOrWhiteSpace(text))
                {
                    // RemoveEmptyEntries drops the empty piece left by the trailing comma that
                    // Save writes.
                    foreach (string s in text.Split(new char[]
			{
				','
			}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int item;
                        if (int.TryParse(s, out item))
                        {
                            this.downloadedPartial.Add(item);
                        }
                    }
                }
            }
        }

        public void Save(IProductionStoreNode node)
        {
            lock (this.sync)
            {
                node.SetValue("PartialSize", this.partialSize);
                StringBuilder stringBuilder = new StringBuilder();
                foreach (int partial in this.downloadedPartial)
                {
                    // Writes a list with a trailing comma, such as "1,2,5,".
                    stringBuilder.Append(partial).Append(",");
                }
                node.SetValue("DownloadedPartial", stringBuilder.ToString());
            }
        }

        /// <summary>
        /// True when some part numbered above the cursor is not yet finished; parts at or below the
        /// cursor are not checked.
        /// </summary>
        public bool HasPartial {
            get {
                lock (sync) {
                    if (currentPartial >= totalPartials) {
                        return false;
                    }

                    for (int i = currentPartial + 1; i <= totalPartials; i++) {
                        if (!downloadedPartial.Contains(i)) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Setting the size recomputes totalPartials from fileSize so the two stay consistent.
        /// </summary>
        public int PartialSize {
            get { return partialSize; }
            private set {
                if (value > 1) {
                    partialSize = value;
                    totalPartials = (int)((fileSize + partialSize - 1) / partialSize);
                }
                else {
                    partialSize = int.MaxValue;
                    totalPartials = 1;
                }
            }
        }

        /// <summary>
        /// Changing the size recomputes the part count with the current part length.
        /// </summary>
        public long FileSize {
            get { return fileSize; }
            set {
                fileSize = value;
                totalPartials = (int)((fileSize + partialSize - 1) / partialSize);
            }
        }

        public int DownloadedCount {
            get {
                int result;
                lock (sync) {
                    result = this.downloadedPartial.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// Setting the count forces partialSize to int.MaxValue. OnWork sets it to 1 when the
        /// server ignores ranges, so part 1 then spans the whole file.
        /// </summary>
        public int TotalPartials {
            get { return totalPartials; }
            set {
                totalPartials = value;
                partialSize = int.MaxValue;
            }
        }

        public int CurrentPartial {
            get { return this.currentPartial; }
            set { this.currentPartial = value; }
        }

        /// <summary>
        /// True only after a task has claimed the whole-file download and the file is a single
        /// part; OnWork uses it so one task alone writes after a 200 reply.
        /// </summary>
        public bool HasThreadDownload
        {
            get { 
                return this.hasThreadDownload && this.totalPartials == 1; 
            }
            set { this.hasThreadDownload = value; }
        }
    }

    /// <summary>
    /// Fetches one part. It retries on other hosts after a failure and resumes inside the part from
    /// the bytes already written.
    /// </summary>
    internal class HttpDownloadTask : AsyncTask
    {
        private string url;
        private string filePath;
        private System.Net.HttpWebRequest request;
        private System.Net.HttpWebResponse response;
        private FileStream destStream;
        private readonly object closeLock = new object();
        private int rangeFrom;
        private int rangeTo;
        private int id;
        private long totalSize;
        private long contentSize; 
        private int downloadedSize;
        private bool useLocalProxy;
        private TimeSpan elapseTime;
        private DownloadHost host;
        /// <summary>
        /// Addresses already tried by this task; the list is passed to GetHostInfo each round.
        /// </summary>
        private List<HostInfo> connectsIPAddr = new List<HostInfo>();
        private PartialManager partialManager;


        /// <summary>
        /// Raised once per response with whether it was 206 and its content length; the handler can
        /// cancel the task.
        /// </summary>
        public EventHandler<PartialEventArgs> PartialChange;

        /// <summary>
        /// The range and id are fixed here, so the task must be constructed in the order the parts
        /// are to be claimed from the shared manager.
        /// </summary>
        public HttpDownloadTask(DownloadHost host, string url, string filePath, long totalSize, bool useLocalProxy, PartialManager partialManager, bool autoStart = true)
        {
            var partial = partialManager.NextPartial();
            this.rangeFrom = partial.X;
            this.rangeTo = partial.Y;
            // After NextPartial the cursor equals the part number just handed out.
            this.id = partialManager.CurrentPartial;

            this.host = host;
            this.url = url;
            this.filePath = filePath;
            this.totalSize = totalSize;
            this.useLocalProxy = useLocalProxy;
            this.partialManager = partialManager;
            if (autoStart)
            {
                Start();   
            }
        }

        /// <summary>
        /// Returns true when the part is written or needs no writing, and false on cancel, an HTML
        /// reply, host exhaustion or an unexpected error.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            for (; ; ) {
                DateTime startTime = DateTime.Now;
                // A null host ends the loop, and the method returns false.
                HostInfo hostInfo = this.host.GetHostInfo(connectsIPAddr);
                if (hostInfo == null)
                    break;
                connectsIPAddr.Add(hostInfo);

                // Without the local proxy, the host name in the URL is replaced by the chosen IP,
                // and GetResponse passes the name back through AddHost.
                var requestUrl =  useLocalProxy ? url : url.Replace(this.host.host, hostInfo.IPAddress.ToString());

                try
                {
                    request = WebRequest.Create(requestUrl) as System.Net.HttpWebRequest;
                    response = GetResponse(request, hostInfo);

                    // An HTML body is treated as an error page, not file data, so no other host is
                    // tried.
                    if (response != null && response.ContentType != null && response.ContentType.Contains("text/html")) {
                        ErrorCode = (int)response.StatusCode;
                        ErrorText = "Contains('text/html')";
                        return false;
                    }

                    // contentSize is kept so the 206 path can pass it to UpdateSpeed.
                    PartialEventArgs partialEventArgs = OnPartialChange(response.StatusCode == HttpStatusCode.PartialContent, contentSize = response.ContentLength);
                    if (partialEventArgs.Cancel)
                    {
                        Cancel();
                        return false;
                    }

                    switch (response.StatusCode)
                    {
                        // The server ignored the range and is sending the whole file, so the task
                        // restarts at byte 0 as a single part.
                        case HttpStatusCode.OK:
                            this.downloadedSize = 0;
                            this.rangeFrom = 0;
                            this.partialManager.TotalPartials = 1;
                            // Another task already owns the whole-file download, so this one
                            // succeeds without writing.
                            if (this.partialManager.HasThreadDownload)
                            {
                                return true;
                            }
                            this.partialManager.HasThreadDownload = true;
                            goto case HttpStatusCode.PartialContent;
                        // Reached directly for a 206 reply, or by fall-through from a claimed 200.
                        case HttpStatusCode.PartialContent:
                            this.Download(response);
                            elapseTime = DateTime.Now - startTime;
                            hostInfo.UpdateSpeed(elapseTime, contentSize);
                            return true;
                        // Any other status moves on to the next host; the finally block still
                        // closes the response first.
                        default:
                            ErrorCode = (int)response.StatusCode;
                            ErrorText = response.StatusDescription;
                            continue;
                    }
                }
                catch (System.Net.WebException ex) {
                    // A cancel-time exception skips the retry and falls through to break, so the
                    // method returns false.
                    if (!IsCancelled) {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0} areaId:{3} downloadedSize:{1} Error:{2}", hostInfo.IPAddress.ToString(), downloadedSize, ex.Message, id), "HttpDownloadTask.OnWork()");
                        ErrorText = ex.Message;
                        // Moves the start past the bytes already written, so the next host's
                        // request resumes mid-part.
                        this.rangeFrom += this.downloadedSize;
                        this.downloadedSize = 0;
                        if (ex.Status == WebExceptionStatus.Timeout) {
                            hostInfo.UpdateSpeed(DateTime.Now - startTime, this.downloadedSize);
                        }
                        // The whole range was already received before the failure, so the part
                        // counts as done.
                        if (this.rangeFrom > this.rangeTo) {
                            return true;
                        }
                        continue;
                    }
                }
                catch (Exception ex)
                {                    
                    // Unexpected errors are reported through DoComplete and are not retried on
                    // another host.
                    if (!IsCancelled)
                    {
                        System.Diagnostics.Trace.WriteLine(ex, "HttpDownloadTask.OnWork()");
                        DoComplete(false, ex);
                    }
                }
                finally
                {
                    // Runs on every exit from the try, including continue, so each attempt
                    // releases its stream, response and request.
                    Close();
                }
                break;
            }

            return false;
        }

        /// <summary>
        /// The range header is inclusive at both ends, matching NextPartial's Point, with a
        /// 10-second timeout and no connection reuse.
        /// </summary>
        private System.Net.HttpWebResponse GetResponse(System.Net.HttpWebRequest request, HostInfo hostInfo) {
            request.Timeout = 10 * 1000;
            request.Method = "GET";
            request.KeepAlive = false;
            request.AddRange(this.rangeFrom, this.rangeTo);
            // With the local proxy, the host's IP becomes the proxy at the URL's own port, and the
            // original host name stays in the URL.
            if (useLocalProxy)
            {
                request.Proxy = new System.Net.WebProxy(hostInfo.IPAddress.ToString(), request.RequestUri.Port);
            }
            else
            {
                request.AddHost(this.host.host);
            }

            return request.GetResponse() as System.Net.HttpWebResponse;
        }

        private void Download(System.Net.HttpWebResponse response) {
            // FileShare.ReadWrite lets other part tasks open the same file at the same time. A
            // cancelled part does not open it, so it cannot make a file again that was deleted.
            lock (closeLock)
            {
                if (IsCancelled)
                    return;
                destStream = new FileStream(this.filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write, FileShare.ReadWrite);
            }
            // The using block disposes the stream on exit; Close may already have closed it after
            // a cancel.
            using (destStream)
            {
                // Pre-sizing the file to totalSize lets parts be written at their offsets,
                // whatever order they finish in.
                if (PartialChange != null) {
                    destStream.SetLength(this.totalSize);
                }
                // The stream position is this part's first byte, or 0 after a 200 reply.
                destStream.Position = this.rangeFrom;
                Download(response, destStream);
            }
        }

        /// <summary>
        /// Copies the body in 4 KiB blocks, with a 20-second timeout on each read.
        /// </summary>
        private void Download(System.Net.WebResponse response, Stream destStream) {
            using (var stream = response.GetResponseStream())
            {
                int readCount;
                byte[] buffer = new byte[4096];
                stream.ReadTimeout = 20000;
                while ((readCount = (stream.Read(buffer, 0, 4096))) > 0) {
                    destStream.Write(buffer, 0, readCount);
                    // The running count is what the WebException handler adds to rangeFrom to
                    // resume.
                    downloadedSize += readCount;
                }
            }
        }

        /// <summary>
        /// Builds the args even without a handler, so OnWork can always read Cancel.
        /// </summary>
        private PartialEventArgs OnPartialChange(bool isSupport, long fileSize)
        {
            var handle = this.PartialChange;
            var args = new PartialEventArgs(isSupport, fileSize);
            if (handle != null) {
                // The handler runs on this thread, so a Cancel it sets is seen by the caller.
                handle(isSupport, args);
            }
            return args;
        }

        public string Url {
            get { return url; }
        }

        public int Id {
            get { return id; }
        }

        /// <summary>
        /// Takes the same lock as Download, so cancelling cannot interleave with opening the file.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            lock (closeLock)
                Close();
            base.OnCanceling(e);
        }

        /// <summary>
        /// Clears destStream before closing it, so a second call finds nothing to close; every
        /// exception here is swallowed.
        /// </summary>
        private void Close()
        {
            try
            {
                var ds = this.destStream;
                if (ds != null)
                {
                    this.destStream = null;
                    if(ds.CanWrite)
                        ds.Flush();
                    ds.Close();
                }

                if(response != null)
                {
                    this.response.Close();
                    this.response = null;
                }

                // Aborting the request also ends any read still blocked on the response stream of
                // another thread.
                if (request != null) {
                    request.Abort();
                    this.response = null;
                }
            }
            catch { }
        }
    }


    /// <summary>
    /// Carries what OnPartialChange reports: whether the reply was 206 and its content length, plus
    /// a Cancel flag the handler may set.
    /// </summary>
    internal class PartialEventArgs: EventArgs {
        public bool IsSupport { get; set; }
        public long FileSize { get; set; }
        public bool Cancel { get; set; }

        public PartialEventArgs(bool isSupport, long fileSize) {
            this.IsSupport = isSupport;
            this.FileSize = fileSize;
        }
    }
}
