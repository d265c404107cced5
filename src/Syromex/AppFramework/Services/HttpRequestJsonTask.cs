using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Sends one HTTP request to a JSON service and reads its answer
    /// {"code": 0, "msg": "ok", "time": server unix seconds, "data": ...}. Parameters that are not
    /// posted go into the query string; posted ones go into a form body, or a multipart body when
    /// a file parameter is present. Without posted parameters the request is a GET.
    /// </summary>
    class HttpRequestJsonTask : AsyncTask
    {
        protected string url;
        protected List<RequestParameter> parameters;
        protected JToken jresponse;
        private DateTime lastModifiedTime;
        private HttpWebRequest request;

        public HttpRequestJsonTask(string url, params RequestParameter[] parameters)
        {
            this.url = url;
            this.parameters = new List<RequestParameter>(parameters);
        }

        /// <summary>
        /// The "data" of the answer as an object; null when it is no object.
        /// </summary>
        public JObject ResultObject
        {
            get { return jresponse as JObject; }
        }

        /// <summary>
        /// The server time of the answer ("time"), as local time.
        /// </summary>
        public DateTime LastModifiedTime
        {
            get { return lastModifiedTime; }
        }

        public override object Result
        {
            get { return ResultObject; }
        }

        /// <summary>
        /// The address with every parameter that is not posted, in order, as name=value. The posted
        /// parameters and the file parameters among them are handed back.
        /// </summary>
        protected string BuildRequestUrl(out List<RequestParameter> postParameters, out List<RequestFileParameter> fileParameters)
        {
            postParameters = new List<RequestParameter>();
            fileParameters = new List<RequestFileParameter>();

            StringBuilder sb = new StringBuilder(url);
            char last = url.Length > 0 ? url[url.Length - 1] : '?';
            string separator = (last == '?' || last == '&') ? string.Empty : (url.IndexOf('?') >= 0 ? "&" : "?");
            foreach (RequestParameter parameter in parameters)
            {
                if (parameter.Post)
                {
                    postParameters.Add(parameter);
                    if (parameter is RequestFileParameter)
                    {
                        fileParameters.Add((RequestFileParameter)parameter);
                    }
                    continue;
                }

                sb.Append(separator).Append(parameter.Name).Append('=').Append(Uri.EscapeDataString((string)parameter.Value ?? string.Empty));
                separator = "&";
            }

            return sb.ToString();
        }

        protected override bool OnWork(object workUserState)
        {
            List<RequestParameter> postParameters;
            List<RequestFileParameter> fileParameters;
            string requestUrl = BuildRequestUrl(out postParameters, out fileParameters);

            string response;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.UserAgent = HttpWebRequestHelper.DefaultUserAgent;
                request.Timeout = 30 * 1000;
                if (postParameters.Count == 0)
                {
                    request.Method = "GET";
                }
                else
                {
                    request.Method = "POST";
                    if (fileParameters.Count > 0)
                    {
                        WriteMultipart(request, postParameters);
                    }
                    else
                    {
                        WriteForm(request, postParameters);
                    }
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
                {
                    response = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
                ErrorCode = errorResponse != null ? (int)errorResponse.StatusCode : (int)ex.Status;
                ErrorText = ex.Message;
                if (errorResponse != null)
                {
                    errorResponse.Close();
                }
                return false;
            }
            finally
            {
                request = null;
            }

            return CheckResponse(response);
        }

        private static void WriteForm(HttpWebRequest request, List<RequestParameter> postParameters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (RequestParameter parameter in postParameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(parameter.Name).Append('=').Append(Uri.EscapeDataString((string)parameter.Value ?? string.Empty));
            }

            byte[] body = Encoding.UTF8.GetBytes(sb.ToString());
            request.ContentType = HttpWebRequestHelper.XFormContentType;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// Plain fields become form fields and files become file parts. A file parameter with
        /// neither stream nor file name is left out.
        /// </summary>
        private void WriteMultipart(HttpWebRequest request, List<RequestParameter> postParameters)
        {
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream stream = request.GetRequestStream())
            {
                foreach (RequestParameter parameter in postParameters)
                {
                    RequestFileParameter fileParameter = parameter as RequestFileParameter;
                    if (fileParameter == null)
                    {
                        WriteText(stream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n",
                            boundary, parameter.Name, (string)parameter.Value));
                    }
                    else if (!fileParameter.IsEmpty)
                    {
                        WriteText(stream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                            boundary, parameter.Name, Path.GetFileName(fileParameter.FileName ?? parameter.Name)));
                        fileParameter.CopyTo(this, stream);
                        WriteText(stream, "\r\n");
                    }
                }
                WriteText(stream, "--" + boundary + "--\r\n");
            }
        }

        private static void WriteText(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the answer. Code 0 is success; any other code sets ErrorCode and ErrorText from
        /// "code" and "msg" and hands the raw answer to ResponseException.
        /// </summary>
        protected virtual bool CheckResponse(string response)
        {
            try
            {
                // Dates stay text, as the callers parse them themselves.
                JObject jo;
                using (JsonTextReader reader = new JsonTextReader(new StringReader(response)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    jo = JObject.Load(reader);
                }
                jresponse = jo["data"];

                long time;
                if (long.TryParse(Convert.ToString(jo["time"]), out time))
                {
                    lastModifiedTime = DateTimeUtils.DateTimeFromEpoch(time).ToLocalTime();
                    OnlineDateTime.Start(lastModifiedTime);
                }

                int code = jo.Value<int>("code");
                if (code == 0)
                {
                    return true;
                }

                ErrorCode = code;
                ErrorText = jo.Value<string>("msg");
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
            }

            ResponseException(response);
            return false;
        }

        protected virtual void ResponseException(string response)
        {
            Loger.WriteLine(string.Concat(GetType().Name, " response error: ", response), LogLevel.Error);
        }

        /// <summary>
        /// Aborting the request ends a blocking send or read at once.
        /// </summary>
        protected override void OnCanceling(EventArgs e)
        {
            HttpWebRequest r = request;
            if (r != null)
            {
                r.Abort();
            }
            base.OnCanceling(e);
        }
    }
}
