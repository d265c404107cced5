/*
 * Adds HttpWebRequest extensions that build the Range header by hand and force the Host value a
 * request sends, and sets the process-wide default proxy. The AddRange overloads check their
 * arguments and pass strings to the bool overload, which appends to any existing Range header.
 * AddHost swaps in a CusteredHeaderCollection that writes its Host value when the headers are
 * serialized. InitDefaultProxy picks the proxy from app settings or from the logged-on user's
 * Internet Settings.
 */
using System;
using System.Net;
using System.Reflection;
using Syromex.AppFramework.Common;

namespace System.Net
{
    /// <summary>
    /// HttpWebRequest请求中添加Range的帮助类
    /// </summary>
    public static  class HttpWebRequestHelper
    {
        public const string DefaultUserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0;)";
        public const string XFormContentType = "application/x-www-form-urlencoded";

        /// <exception cref="InvalidOperationException">An existing range specification uses a range specifier different from the one specified.</exception>
        public static void AddRange(this HttpWebRequest This, long from, long to)
        {
            AddRange(This, "bytes", from, to);
        }

        public static void AddRange(this HttpWebRequest This, long range)
        {
            AddRange(This, "bytes", range);
        }

        public static void AddRange(this HttpWebRequest This, string rangeSpecifier, long range)
        {
            if (rangeSpecifier == null)
            {
                throw new ArgumentNullException("rangeSpecifier");
            }

            if (!IsValidToken(rangeSpecifier))
            {
                throw new ArgumentException("The supplied string is not a valid HTTP token.", "rangeSpecifier");
            }

            // A non-negative range passes "" as the end, so 100 gives "bytes=100-" (from byte 100
            // to the end). A negative range passes null, so -500 gives "bytes=-500" (the last 500
            // bytes).
            if (!AddRange(This, rangeSpecifier, range.ToString(System.Globalization.NumberFormatInfo.InvariantInfo),
                (range >= 0) ? "" : null))
            {
                throw new InvalidOperationException("A different range specifier has already been added to this request.");
            }
        }

        /// <summary>
        /// Does no token check itself. If the existing header uses a different specifier, ignoring
        /// case, it returns false and changes nothing. Otherwise the new range is comma-appended,
        /// so "bytes=0-99" plus 200 and 299 becomes "bytes=0-99,200-299". An existing header
        /// without '=' makes Substring throw.
        /// </summary>
        public static bool AddRange(this HttpWebRequest This, string rangeSpecifier, string from, string to)
        {
            string curRange = This.Headers["Range"];
            if (curRange == null || curRange.Length == 0)
            {
                curRange = rangeSpecifier + "=";
            }
            else
            {
                // If the current range's range specifier differs from the new range's specifier, 
                // then throw an exception.
                if (String.Compare(curRange.Substring(0, curRange.IndexOf('=')), rangeSpecifier,
                    StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return false; // Range specifiers mismatched
                }

                curRange = curRange + ",";
            }

            curRange += from.ToString();
            if (to != null)
            {
                curRange += "-" + to;
            }

            This.Headers["Range"] = curRange;

            return true;
        }

        public static void AddRange(this HttpWebRequest This, string rangeSpecifier, long from, long to)
        {
            if (rangeSpecifier == null)
            {
                throw new ArgumentNullException("rangeSpecifier");
            }
            // Both bounds must be non-negative and from must not exceed to; from == to is allowed,
            // so 5 and 5 give "bytes=5-5".
            if ((from < 0) || (to < 0))
                throw new ArgumentOutOfRangeException("from, to", "The From or To parameter cannot be less than 0.");
            if (from > to)
                throw new ArgumentOutOfRangeException("from", "The From parameter cannot be less than To.");
            if (!IsValidToken(rangeSpecifier))
            {
                throw new ArgumentException("The supplied string is not a valid HTTP token.", "rangeSpecifier");
            }

            if (!AddRange(This, rangeSpecifier,
                from.ToString(System.Globalization.NumberFormatInfo.InvariantInfo),
                to.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)))
            {
                throw new InvalidOperationException("A different range specifier has already been added to this request.");
            }
        }

        /// <summary>
        /// The Host header cannot be set directly. This swaps the request's private header field,
        /// found by name through reflection, for a collection whose ToString writes the given Host
        /// value. The existing headers are copied across first. Where that field does not exist
        /// (Mono), the Host property of .NET 4 sets the header.
        /// </summary>
        public static void AddHost(this HttpWebRequest request, string value)
        {
            //we cant set the Host header so we need to use reflection here
           var hrh = request.GetType().GetField("_HttpRequestHeaders", BindingFlags.GetField| BindingFlags.NonPublic | BindingFlags.Instance );
            if (hrh == null)
            {
                request.Host = value;
                return;
            }
            var wc = new CusteredHeaderCollection(value);

            // The existing headers are copied first because the new collection replaces the
            // request's own one, and anything left behind would be lost.
            foreach (string key in request.Headers.AllKeys)
            {
                wc[key] = request.Headers[key];
            }

            hrh.SetValue(request, wc);
        }

        /// <summary>
        /// HTTP separator characters and whitespace; IsValidToken rejects any string that contains
        /// one.
        /// </summary>
        internal static readonly char[] InvalidParamChars = new char[]{
            '(', ')', '<', '>', '@', 
            ',', ';', ':', '\\', '"', '\'',
            '/', '[', ']', '?', '=', 
            '{', '}', ' ', '\t', '\r', '\n'};

        /// <summary>
        /// A token must be non-empty, contain no InvalidParamChars and be printable ASCII. "bytes"
        /// passes, "by tes" fails on the space and "" fails on length. Callers check for null
        /// first, because a null token would throw here.
        /// </summary>
        internal static bool IsValidToken(String token)
        {
            return token.Length > 0 &&
                   token.IndexOfAny(InvalidParamChars) == -1 &&
                   !ContainsNonAsciiChars(token);
        }

        /// <summary>
        /// Returns true for control characters below 0x20 and for anything above 0x7E, such as DEL
        /// or non-ASCII letters.
        /// </summary>
        internal static bool ContainsNonAsciiChars(String token)
        {
            for (int i = 0; i < token.Length; ++i)
            {
                if ((token[i] < 0x20) || (token[i] > 0x7e))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a user token from ProcessHelper for the session passed as 0 and impersonates it, so
        /// the registry handle opens that user's hive. Reads ProxyEnable and ProxyServer from its
        /// Internet Settings. Nothing happens when no token comes back.
        /// </summary>
        public static void InitDefaultProxyByIE()
        {
            int sessionID;
            IntPtr userToken;
            ProcessHelper.GetSessionId(0, out sessionID, out userToken);
            if (userToken!=IntPtr.Zero)
            {
                NativeMethods.ImpersonateLoggedOnUser(userToken);
                try
                {

                    string productRegKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
                    IntPtr productRegKeyHandle = RegistryHelper.GetImpersonateUserRegistryHandle(RegistrySecurity.KEY_ALL_ACCESS);

                    int proxyEnable = 0;
                    string proxyServer = string.Empty;
                    using (var hk1 = RegistryHelper._pointerToRegistryKey(productRegKeyHandle, false, true))
                    {
                        using (var hk2 = hk1.OpenSubKey(productRegKeyPath, false))
                        {
                            if (hk2 != null)
                            {
                                RegistryProductStore store = new RegistryProductStore(hk2);
                                proxyEnable = Convert.ToInt32(store.GetValue("ProxyEnable", 0));
                                proxyServer = Convert.ToString(store.GetValue("ProxyServer", string.Empty));
                            }
                        }
                    }

                    // Changes the default proxy only when ProxyEnable is 1 and ProxyServer is not
                    // blank.
                    if (proxyEnable == 1 && !StringUtils.IsNullOrWhiteSpace(proxyServer))
                    {
                        WebProxy p = null;
                        // A per-protocol list such as "http=a:8080;https=b:443" gives
                        // WebProxy("a:8080"). If such a list has no http= entry, p stays null and
                        // the default is left as it was. A value without ';' is used as is.
                        string[] proxyServers = proxyServer.Split(';');
                        if (proxyServers.Length > 1)
                        {
                            foreach (var ps in proxyServers)
                            {
                                if (ps.StartsWith("http=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    p = new WebProxy(ps.Split('=')[1]);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            p = new WebProxy(proxyServer);
                        }
                        if (p != null)
                        {
                            HttpWebRequest.DefaultWebProxy = p;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("InitDefaultProxy2 Exception:"+ex.ToString(), LogLevel.Error);
                }
                finally
                {
                    // Reverting in finally keeps the thread from holding the user identity after
                    // an exception, and the token is closed on every path.
                    NativeMethods.RevertToSelf();
                    NativeMethods.CloseHandle(userToken);
                }
            }

        }
        
        /// <summary>
        /// 初始化默认代理
        /// </summary>
        public static void InitDefaultProxy()
        {
            //清空默认
            HttpWebRequest.DefaultWebProxy = null;
            // ProxyType 1 uses the configured server and 2 uses the user's Internet Settings. Any
            // other value leaves DefaultWebProxy null after the reset above.
            WebProxy p = null;
            //用户定义
            if (SystemAttributeUtils.Instance.ProxyType == 1)
            {
                try
                {
                    string proxyIP = SystemAttributeUtils.Instance.ProxyServer;
                    int port = SystemAttributeUtils.Instance.ProxyPort;
                    string proxyUserName = SystemAttributeUtils.Instance.UserName;
                    string proxyPassword = SystemAttributeUtils.Instance.Password;
                    string proxyDomainName = SystemAttributeUtils.Instance.Domain;

                    string proxy = string.Format("{0}:{1}", proxyIP, port);
                    p = new WebProxy(proxy);
                    // All three of user, password and domain give domain credentials. User and
                    // password without a domain give plain credentials. Anything else leaves the
                    // proxy without credentials.
                    if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyPassword) && !string.IsNullOrEmpty(proxyDomainName))
                    {
                        p.Credentials = new NetworkCredential(proxyUserName, proxyPassword, proxyDomainName);
                    }
                    else if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyPassword) && string.IsNullOrEmpty(proxyDomainName))
                    {
                        p.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                    }
                    HttpWebRequest.DefaultWebProxy = p;
                    HttpWebRequest.DefaultWebProxy.Credentials = p.Credentials;
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("InitDefaultProxy Exception:" + ex.ToString(), LogLevel.Error);
                }
            }
            else if (SystemAttributeUtils.Instance.ProxyType == 2)
            {
                //IE指定
                //首先等待explorer.exe启动
                WaitExplorerStart();
                InitDefaultProxyByIE();
            }

        }

        /// <summary>
        /// Polls every 100 ms until ProcessHelper returns a positive explorer process id. There is
        /// no timeout, so the calling thread blocks for as long as explorer is absent.
        /// </summary>
        public static void WaitExplorerStart()
        {
            while (true)
            {
                var explorerid = ProcessHelper.GetExplorerProcessId();
                if (explorerid > 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// 主要支持WebRequest请求中支持使用censure服务器访问
    /// </summary>
    public class CusteredHeaderCollection : WebHeaderCollection
    {
        /// <summary>
        /// Becomes true after the first ToString call, when the headers have been serialized with
        /// the replaced Host.
        /// </summary>
        public bool HostHeaderValueReplaced
        {
            get;
            private set;
        }

        public  string ClusterUrl
        {
            get;
            private set;
        }

        public CusteredHeaderCollection(string commonClusterUrl)
        {
            if (string.IsNullOrEmpty("commonClusterUrl"))
            {
                throw new ArgumentNullException("commonClusterUrl");
            }
            // This value is written into Host each time ToString runs.
            this.ClusterUrl = commonClusterUrl;
        }

        /// <summary>
        /// Sets Host through this collection's indexer just before base serialization, so any
        /// earlier Host value is overwritten in the text that is returned.
        /// </summary>
        public override string ToString()
        {
            this["Host"] = ClusterUrl;
            var ret = base.ToString();
            this.HostHeaderValueReplaced = true;
            return ret;
        }
    }
}
