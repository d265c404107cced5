using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace A
{
    public abstract class LNI : TPI
    {
        /// <summary>
        /// Shared by all instances and created once in the static constructor.
        /// </summary>
        private static CookieContainer cookies;

        private string baseUrl;

        private string host;

        private DateTime lastModified;

        private HttpWebRequest request;

        private HttpWebResponse response;

        protected List<QNI> parameters;

        public string FL()
        {
            return this.host;
        }

        public DateTime KL()
        {
            return this.lastModified;
        }

        public HttpWebResponse EL()
        {
            return this.response;
        }

        public static CookieContainer DL()
        {
            return LNI.cookies;
        }

        static LNI()
        {
            LNI.cookies = new CookieContainer();
        }

        public LNI(string url)
        {
            // Replaced by the response's LastModified once a response arrives.
            this.lastModified = AXI.I();
            this.baseUrl = url;
            this.parameters = new List<QNI>();
        }

        protected abstract bool DL(HttpWebResponse webResponse);

        public override void YL()
        {
            // Copying the field to a local means the finally block in DL(object) clearing it
            // cannot turn the null check and Abort into a null dereference.
            HttpWebRequest current = this.request;
            if (current != null)
            {
                current.Abort();
            }
            base.YL();
        }

        protected string DL(out int fileCount, out int uploadCount)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(this.baseUrl);
            int num = 0;
            fileCount = 0;
            uploadCount = 0;
            foreach (QNI current in this.parameters)
            {
                if (current.I)
                {
                    fileCount++;
                    BNI bNI = BZI.I(current);
                    if (bNI != null && !bNI.Z())
                    {
                        uploadCount++;
                        this.GW();
                    }
                }
                else
                {
                    // num counts only query pairs, so flagged parameters never cause a stray '&'.
                    if (num > 0)
                    {
                        stringBuilder.Append('&');
                    }
                    stringBuilder.AppendFormat("{0}={1}", Uri.EscapeDataString(current.Name), Uri.EscapeDataString(Convert.ToString(current.Value)));
                    num++;
                }
            }
            return stringBuilder.ToString();
        }

        private bool ZL(HttpWebRequest webRequest)
        {
            // Appending the current tick count in hex makes the boundary differ between requests.
            string boundaryPrefix = "-------------------7d91351e1e32";
            long ticks = DateTime.Now.Ticks;
            string text = boundaryPrefix + ticks.ToString("x");
            webRequest.ContentType = string.Format("multipart/form-data; boundary={0}", text);
            string newLine = "\r\n";
            string text2 = SHI.I("--", text, newLine);
            string value = QZI.I("--", text, "--", newLine);
            Stream requestStream = webRequest.GetRequestStream();
            try
            {
                StreamWriter streamWriter = new StreamWriter(requestStream, new UTF8Encoding(false));
                foreach (QNI current in this.parameters)
                {
                    // Unflagged parameters were already placed in the URL and are left out of the
                    // body.
                    if (!current.I)
                    {
                        continue;
                    }
                    BNI bNI = BZI.I(current);
                    // A flagged parameter without a BNI becomes a plain text field; one whose BNI
                    // has Z() true is skipped entirely.
                    if (bNI == null)
                    {
                        streamWriter.Write(text2);
                        streamWriter.Write(string.Format("Content-Disposition: form-data; name=\"{0}\"", current.Name));
                        streamWriter.Write(newLine);
                        streamWriter.Write(newLine);
                        streamWriter.Write(current.Value.ToString());
                        streamWriter.Write(newLine);
                    }
                    else if (!bNI.Z())
                    {
                        streamWriter.Write(text2);
                        streamWriter.Write(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", bNI.Name, Path.GetFileName(bNI.jc)));
                        streamWriter.Write(newLine);
                        streamWriter.Write("Content-Type: application/x-gzip");
                        streamWriter.Write(newLine);
                        streamWriter.Write(newLine);
                        // The writer buffers text, so it must be flushed before BNI writes
                        // straight to requestStream, or the part headers would land after the file
                        // bytes.
                        streamWriter.Flush();
                        // A failed upload returns false before the closing boundary is written and
                        // before GetResponse, so DL(object) returns false as well.
                        if (!bNI.Z(this, requestStream))
                        {
                            return false;
                        }
                        this.te();
                        streamWriter.Write(newLine);
                    }
                }
                // The closing delimiter ends the multipart body after all parts.
                streamWriter.Write(value);
                streamWriter.Flush();
            }
            finally
            {
                if (requestStream != null)
                {
                    ((IDisposable)requestStream).Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Writes flagged parameters as an escaped urlencoded body, the same format the query
        /// string uses; the ContentType set in DL(object) is kept for this path.
        /// </summary>
        private void DL(HttpWebRequest webRequest)
        {
            Stream requestStream = webRequest.GetRequestStream();
            try
            {
                StreamWriter streamWriter = new StreamWriter(requestStream, new UTF8Encoding(false));
                try
                {
                    int num = 0;
                    foreach (QNI current in this.parameters)
                    {
                        if (current.I)
                        {
                            if (num > 0)
                            {
                                streamWriter.Write('&');
                            }
                            streamWriter.Write(Uri.EscapeDataString(current.Name));
                            streamWriter.Write('=');
                            streamWriter.Write(Uri.EscapeDataString(current.Value.ToString()));
                            num++;
                        }
                    }
                    streamWriter.Flush();
                }
                finally
                {
                    if (streamWriter != null)
                    {
                        ((IDisposable)streamWriter).Dispose();
                    }
                }
            }
            finally
            {
                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }
        }

        /// <summary>
        /// Picks the method from the counts: any pending upload gives a multipart POST, other
        /// flagged parameters a urlencoded POST, and none a GET.
        /// </summary>
        protected override bool DL(object state)
        {
            // FL receives TW() plus two; te() is then called twice in this method, after building
            // the URL and after the response, and once after each finished upload.
            this.FL(this.TW() + 2);
            int uploadCount;
            int fileCount;
            string url = this.DL(out fileCount, out uploadCount);
            this.te();
            Uri requestUri = new Uri(url);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUri);
            try
            {
                // Stored so YL can abort it while this call is blocked; the finally block clears
                // it.
                this.request = httpWebRequest;
                this.host = httpWebRequest.RequestUri.Host;
                httpWebRequest.AllowAutoRedirect = true;
                // The multipart path overwrites this with a boundary-bearing content type.
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.UserAgent = "A1-Remote/1.1";
                httpWebRequest.CookieContainer = LNI.cookies;
                if (uploadCount > 0)
                {
                    httpWebRequest.Method = "POST";
                    this.KL(uploadCount);
                    if (!this.ZL(httpWebRequest))
                    {
                        return false;
                    }
                }
                else if (fileCount > 0)
                {
                    httpWebRequest.Method = "POST";
                    this.DL(httpWebRequest);
                }
                else
                {
                    httpWebRequest.Method = "GET";
                }
                // GetResponse throws WebException for error statuses such as 404 or 500, so the
                // non-OK branch below sees other statuses, for example 204.
                this.response = (HttpWebResponse)httpWebRequest.GetResponse();
                this.te();
                if (this.response != null)
                {
                    this.lastModified = this.response.LastModified;
                    if (this.response.StatusCode == HttpStatusCode.OK)
                    {
                        // The finally block closes the response after the subclass returns, so the
                        // subclass must finish reading within this call.
                        return this.DL(this.response);
                    }
                    this.EL(this.response.StatusDescription);
                    this.AW((int)this.response.StatusCode);
                }
            }
            catch (WebException ex)
            {
                ((API)this).ZL(ex);
                // ex.Response is null when no HTTP response came back, such as on a connection
                // failure or an abort, so the exception message is stored instead.
                HttpWebResponse httpWebResponse = (HttpWebResponse)ex.Response;
                if (httpWebResponse != null)
                {
                    this.AW((int)httpWebResponse.StatusCode);
                    this.EL(httpWebResponse.StatusDescription);
                    httpWebResponse.Close();
                }
                else
                {
                    this.EL(ex.Message);
                }
                BSI.I("HTTP get failure", ex);
            }
            finally
            {
                // The response field keeps its reference after closing, so EL() returns a closed
                // response.
                this.request = null;
                if (this.response != null)
                {
                    this.response.Close();
                }
            }
            // Reached after a handled WebException or a non-OK status.
            return false;
        }
    }
}
