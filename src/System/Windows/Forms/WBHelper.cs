/*
 * Configures the Internet Explorer engine behind the WebBrowser control for the current process,
 * and offers URL and query-string helpers. InitBrowser reads the engine version from mshtml.dll.
 * It writes per-executable FeatureControl values under HKEY_CURRENT_USER, then builds a user agent
 * through urlmon and installs it. Two private class factories hand a caller's protocol object to
 * the urlmon internet session, either as a pluggable protocol or as a MIME filter.
 * HttpValueCollection splits a query string into a case-insensitive name/value collection, and
 * ParseQueryString returns one.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.IO;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;

using Syromex.AppFramework.Common;

namespace System.Windows.Forms
{
    /// <summary>
    /// Static state shared by the helpers: the cached default user agent, the last built agent, and
    /// one lazily created hidden WebBrowser that OperUrlHidden reuses and Dispose releases.
    /// </summary>
    public static class WBHelper
    {

        /// <summary>
        /// Win Internal
        /// </summary>

        private const int URLMON_OPTION_USERAGENT = 0x10000001;
        /// <summary>
        /// Declared but not read by any code in this class.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Ansi marshaling: the set call below passes the string's character count as the buffer
        /// length.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        extern private static int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        extern private static int UrlMkGetSessionOption(int dwOption, [Out, In] StringBuilder pBuffer, int dwBufferLength, out int readedLen, int dwReserved);
        [DllImport("urlmon.dll")]
        extern private static int CoInternetGetSession(int sessionMode, out IInternetSession session, int reserved);
        /// <summary>
        /// Two overloads: the IntPtr form lets a call pass a zero pointer to learn the required
        /// size, then pass an allocated buffer of that size.
        /// </summary>
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern private static bool GetUrlCacheEntryInfo([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlName, out INTERNET_CACHE_ENTRY_INFO lpCacheEntryInfo, ref int lpcbCacheEntryInfo);
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern private static bool GetUrlCacheEntryInfo([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlName, IntPtr lpCacheEntryInfo, ref int lpcbCacheEntryInfo);
        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern private static bool InternetSetOption(int hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);


        /// <summary>
        /// IE Session Class For RegisterProtocol
        /// </summary>

        private class InternetProtocalFactory : IClassFactory
        {
            /// <summary>
            /// Handed out behind every interface pointer that CreateInstance returns.
            /// </summary>
            private IInternetProtocolRoot intf;

            public InternetProtocalFactory(IInternetProtocolRoot intf)
            {
                this.intf = intf;
            }

            /// <summary>
            /// pUnkOuter is ignored, so aggregation is not supported. Each recognised interface id
            /// returns a COM pointer onto the same wrapped object. An unrecognised id gets a zero
            /// pointer and a nonzero failure code instead of 0.
            /// </summary>
            public int CreateInstance(object pUnkOuter, Guid riid, out IntPtr ppvObject)
            {
                if (riid == typeof(IInternetProtocolInfo).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocolInfo));
                }
                else if (riid == typeof(IInternetProtocol).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocol));
                }
                else if (riid == typeof(IInternetProtocolRoot).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocolRoot));
                }
                else if (riid == new Guid("00000000-0000-0000-C000-000000000046"))
                {
                    // The remaining recognised identifier returns the object's IUnknown pointer
                    // rather than a typed interface pointer.
                    ppvObject = Marshal.GetIUnknownForObject(intf);
                }
                else
                {
                    ppvObject = IntPtr.Zero;

                    return -2147467262;
                }

                return 0;
            }

            /// <summary>
            /// Does nothing and reports success; no server lifetime is tracked.
            /// </summary>
            public int LockServer(bool fLock)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same lookup as the protocol factory, but it wraps an IInternetProtocol that
        /// RegisterMimeFilter supplies.
        /// </summary>
        private class MimeFilterFactory : IClassFactory
        {
            private IInternetProtocol intf;
            public MimeFilterFactory(IInternetProtocol intf)
            {
                this.intf = intf;
            }

            public int CreateInstance(object pUnkOuter, Guid riid, out IntPtr ppvObject)
            {
                // Cleared first so the failure branch leaves a zero pointer without setting it
                // itself.
                ppvObject = IntPtr.Zero;
                if (riid == typeof(IInternetProtocolInfo).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocolInfo));
                }
                else if (riid == typeof(IInternetProtocol).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocol));
                }
                else if (riid == typeof(IInternetProtocolRoot).GUID)
                {
                    ppvObject = Marshal.GetComInterfaceForObject(intf, typeof(IInternetProtocolRoot));
                }
                else if (riid == new Guid("00000000-0000-0000-C000-000000000046"))
                {
                    ppvObject = Marshal.GetIUnknownForObject(intf);
                }
                else
                {
                    return -2147467262;
                }
                return 0;
            }

            public int LockServer(bool fLock)
            {
                return 0;
            }
        }

        /// <summary>
        /// Public Methods
        /// </summary>

        private static WebBrowser wb;

        /// <summary>
        /// Shared "about:blank" address, created once in the static constructor.
        /// </summary>
        static public readonly Uri BlankUri;

        static WBHelper()
        {
            BlankUri = new Uri("about:blank");
        }


        /// <summary>
        /// Agent string read from urlmon on first use; later AppendUserAgent calls start from it,
        /// so suffixes do not pile up across calls.
        /// </summary>
        private static string defaultUserAgent;
        /// <summary>
        /// Last agent built by AppendUserAgent; stays null until that method runs.
        /// </summary>
        private static string ieUserAgent;

        /// <summary>
        /// Must run before any agent suffix is read through IEUserAgent. The emulation code is the
        /// engine's major version capped at 11. For example, a major version of 9 requests code 9,
        /// and anything above 11 requests 11. GPU rendering, script URL mitigation and GDI
        /// rendering are switched on, and "WAF" is appended to the user agent.
        /// </summary>
        public static void InitBrowser()
        {
            Version version = IEVersion;

            int major = version.Major;

            IEVersionCode browserversion = (IEVersionCode)Math.Min(11, major);
            SetBrowserEmulation(browserversion);

            SetBrowserGpuRendering(true);
            SetBrowserScriptUrlMitigation(true);
            SetBrowserRenderWithGDI(true);

            AppendUserAgent("WAF");
        }

        /// <summary>
        /// Two-call pattern. The first call passes no buffer, so the API reports the size it needs
        /// in cbCacheEntryInfo. Only when the last error says the buffer was too small is memory
        /// allocated. Every other outcome returns an empty string.
        /// </summary>
        public static string GetUrlCacheFile(string url)
        {
            INTERNET_CACHE_ENTRY_INFO internetCacheEntry = new INTERNET_CACHE_ENTRY_INFO();

            int CacheEntryInfoBufferSize = System.Runtime.InteropServices.Marshal.SizeOf(internetCacheEntry);

            // This size value is not passed to either call, and internetCacheEntry is overwritten
            // by PtrToStructure below.
            internetCacheEntry.dwStructSize = CacheEntryInfoBufferSize;

            int cbCacheEntryInfo = 0;

            IntPtr lpCacheEntryInfo = IntPtr.Zero;

            GetUrlCacheEntryInfo(url, IntPtr.Zero, ref cbCacheEntryInfo);

            if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                lpCacheEntryInfo = Marshal.AllocCoTaskMem(cbCacheEntryInfo);

            if (lpCacheEntryInfo != IntPtr.Zero)
            {
                // The second call fills the buffer of the reported size. The header is then copied
                // into a managed struct and the buffer is freed before returning.
                GetUrlCacheEntryInfo(url, lpCacheEntryInfo, ref cbCacheEntryInfo);

                internetCacheEntry = (INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(lpCacheEntryInfo, typeof(INTERNET_CACHE_ENTRY_INFO));

                Marshal.FreeCoTaskMem(lpCacheEntryInfo);

                return internetCacheEntry.lpszLocalFileName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the process-wide internet session and registers a factory that wraps userProtocal
        /// for the given protocol name. If getting the session returns nonzero, nothing is
        /// registered and no error is raised.
        /// </summary>
        public static void RegisterProtocol(string protocalName, IInternetProtocolRoot userProtocal)
        {
            IInternetSession session;
            if (CoInternetGetSession(0, out session, 0) == 0)
            {
                string pwzMimeOut;
                session.RegisterNameSpace(new InternetProtocalFactory(userProtocal), typeof(IInternetProtocol).GUID, protocalName, 1, out pwzMimeOut, 0);
            }
        }

        /// <summary>
        /// Calls UnregisterMimeFilter for the mime type with no factory, then registers a new
        /// factory wrapping userProtocal. The clsid argument is not passed on. A failed session
        /// lookup skips both steps silently.
        /// </summary>
        public static void RegisterMimeFilter(string mime, Guid clsid, IInternetProtocol userProtocal)
        {
            IInternetSession session;
            if (CoInternetGetSession(0, out session, 0) == 0)
            {
                session.UnregisterMimeFilter(null, mime);
                MimeFilterFactory mimeFilterFactory = new MimeFilterFactory(userProtocal);
                session.RegisterMimeFilter(mimeFilterFactory, typeof(IInternetProtocol).GUID, mime);
            }
        }

        public static void AppendUserAgent(string appendUserAgent)
        {

            // On the first call defaultUserAgent is null, giving an empty builder with room for
            // 1024 characters. Later calls start from the cached default.
            StringBuilder sb = new StringBuilder(defaultUserAgent, 1024);

            int padLen;

            if (string.IsNullOrEmpty(defaultUserAgent))
            {
                // Fills sb from urlmon; sb.Capacity bounds how much is written.
                UrlMkGetSessionOption(URLMON_OPTION_USERAGENT, sb, sb.Capacity, out padLen, 0);

                defaultUserAgent = sb.ToString();
            }

            int major = IEVersion.Major;

            // Rewrites the version tokens for newer engines. For example, "Mozilla/4.0
            // (compatible; MSIE 7.0; ...)" on major version 11 becomes "Mozilla/5.0 (compatible;
            // MSIE 11.0; ...)". Replace leaves the string unchanged if a token is absent.
            if (major >= 8)
            {
                sb.Replace("MSIE 7.0", string.Format("MSIE {0}.0", major));

                sb.Replace("Mozilla/4.0", "Mozilla/5.0");
            }

            // The suffix is joined with a bare ";". Appending "WAF" gives "...;WAF".
            sb.Append(";");

            sb.Append(appendUserAgent);

            ieUserAgent = sb.ToString();

            ChangeUserAgent(ieUserAgent);
        }

        /// <summary>
        /// A null userAgent throws here, because Length is read before the native call.
        /// </summary>
        public static void ChangeUserAgent(string userAgent)
        {
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, userAgent, userAgent.Length, 0);
        }

        /// <summary>
        /// Does nothing when the installed major version is below the requested code. The requested
        /// code maps to a registry number such as 11000 or 9000.
        /// </summary>
        public static void SetBrowserEmulation(IEVersionCode iever)
        {

            const string SUBKEY_FEATURECONTROL = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";

            if (IEVersion.Major >= (int)iever)
            {
                int ieVer = 0;

                switch (iever)
                {
                    case IEVersionCode.IE11:
                        ieVer = 11000;
                        break;
                    case IEVersionCode.IE10:
                        ieVer = 10000;
                        break;
                    case IEVersionCode.IE9:
                        ieVer = 9000;
                        break;
                    case IEVersionCode.IE8:
                        ieVer = 8000;
                        break;
                    case IEVersionCode.IE7:
                        ieVer = 7000;
                        break;
                    // A code with no case of its own maps to 11000 if its integer is above 12.
                    // Otherwise it keeps 0, and 0 removes the process's value instead of writing
                    // one.
                    default:
                        if ((int)iever > 12)
                            ieVer = 11000;
                        break;
                }

                try
                {
                    // CreateSubKey opens the key, or creates it if it is absent. Values are named
                    // by the executable's module name, so each process gets its own entry.
                    using (Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SUBKEY_FEATURECONTROL))
                    {
                        string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;

                        if (ieVer == 0)
                            subkey.DeleteValue(appName, false);
                        else
                            subkey.SetValue(appName, ieVer);
                    }
                }
                catch (Exception e)
                {
                    // Registry or process failures are logged and swallowed; the caller gets no
                    // signal.
                    Loger.Write("SetBrowserEmulation Error: ", e);
                }
            }
        }

        /// <summary>
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary>
        /// <param name="value">是否enable</param>

        public static void SetBrowserGpuRendering(bool value)
        {
            // Enabling writes a DWORD 1 and disabling deletes the value. Errors are logged through
            // Loger.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_GPU_RENDERING";

            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.DeleteValue(appName, false);
                }
            }
            catch (Exception e)
            {
                Loger.Write("SetBrowserGpuRendering Error: ", e);
            }
        }


        /// <summary> 
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary> 
        /// <param name="value">是否enable</param> 

        public static void SetBrowserScriptUrlMitigation(bool value)
        {
            // Same enable/delete scheme as GPU rendering, but errors go to Trace instead of Loger.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_SCRIPTURL_MITIGATION";

            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.DeleteValue(appName, false);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "WBHelper.SetBrowserScriptUrlMitigation()");
            }
        }


        /// <summary> 
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary> 
        /// <param name="value">是否enable</param> 

        public static void SetBrowserEnableClipChidrenOptimization(bool value)
        {
            // Unlike the delete-on-false setters above, disabling writes an explicit 0.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION";

            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.SetValue(appName, 0);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "WBHelper.SetBrowserEnableClipChidrenOptimization()");
            }
        }


        /// <summary> 
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary> 
        /// <param name="value">是否enable</param> 

        public static void SetBrowserRenderWithGDI(bool value)
        {
            // Writes 1 or 0, and never deletes. InitBrowser turns this flag on.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI";
            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.SetValue(appName, 0);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "WBHelper.SetBrowserRenderWithGDI()");
            }
        }


        /// <summary> 
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary> 
        /// <param name="value">是否enable</param> 

        public static void SetBrowserInputLegacyMode(bool value)
        {
            // Writes 1 or 0 for the executable name; errors are only traced.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_NINPUT_LEGACYMODE";
            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.SetValue(appName, 0);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "WBHelper.SetBrowserInputLegacyMode()");
            }
        }

        /// <summary> 
        /// 设置系统影响到浏览器的设置如HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\...
        /// </summary> 
        /// <param name="value">是否enable</param> 

        public static void SetLocalScriptBlocking(bool value)
        {
            // Writes 1 or 0 for the executable name. Not called by InitBrowser.
            string SubKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BLOCK_LMZ_SCRIPT";

            try
            {
                using (Microsoft.Win32.RegistryKey SoftKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(SubKey))
                {
                    string appName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
                    if (value)
                        SoftKey.SetValue(appName, 1);
                    else
                        SoftKey.SetValue(appName, 0);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e, "WBHelper.SetLocalScriptBlocking()");
            }
        }

        /// <summary>
        /// First asks the shell to open the URL with its registered handler. Any exception from
        /// that start falls back to launching iexplore.exe. The result is true once a process start
        /// call has not thrown.
        /// </summary>
        public static bool OpenUrl(string url, bool openInNewWindow)
        {
            bool returnValue = false;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(url);
                startInfo.UseShellExecute = true;
                Process.Start(startInfo);
                returnValue = true;
            }
            catch (Exception)
            {
                returnValue = OpenUrlWithIE(url, openInNewWindow);
            }

            return returnValue;
        }

        public static bool OpenUrlWithIE(string url, bool openInNewWindow)
        {

            try
            {
                string arguments;
                // Wraps the URL in quotes so it stays one command-line argument, and encodes
                // embedded quotes. For example, a"b becomes "a%22b". A null URL becomes "".
                string quotedUrl = "\"" + (url ?? string.Empty).Replace("\"", "%22") + "\"";

                if (openInNewWindow)
                {
                    // The -new switch is placed before the URL when a separate window is
                    // requested.
                    arguments = "-new " + quotedUrl;
                }
                else
                    arguments = quotedUrl;

                ProcessStartInfo startInfo = new ProcessStartInfo("iexplore.exe", arguments);

                Process.Start(startInfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads a URL in the shared, never-shown WebBrowser. True means Navigate returned without
        /// throwing, not that the page finished loading.
        /// </summary>
        public static bool OperUrlHidden(string url)
        {
            bool returnValue;

            try
            {
                if (wb == null) wb = new WebBrowser();

                // "&r=" and a fresh GUID are appended so the requested address differs on every
                // call. The whole string is then escaped.
                wb.Navigate(Uri.EscapeUriString(url + "&r=" + Guid.NewGuid().ToString()));

                returnValue = true;
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Releases the shared hidden browser and ignores any exception. The field keeps its
        /// reference.
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (wb != null) wb.Dispose();
            }
            catch
            {

            }
        }

        //
        // Return a HttpValueCollection parsed from query string
        //

        public static NameValueCollection ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            if (encoding == null)
                throw new ArgumentNullException("encoding");
            if (query.Length > 0 && query[0] == '?')
                query = query.Substring(1);

            return new HttpValueCollection(query, false, true, encoding);
        }

        /// <summary>
        /// Reads the file version of mshtml.dll in the system folder on every access; the result is
        /// not cached.
        /// </summary>
        public static Version IEVersion
        {
            get
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mshtml.dll"));

                return new Version(fileVersion.FileMajorPart, fileVersion.FileMinorPart, fileVersion.FileBuildPart, fileVersion.FilePrivatePart);
            }
        }

        /// <summary>
        /// Null until AppendUserAgent has run.
        /// </summary>
        public static string IEUserAgent
        {
            get
            {
                return ieUserAgent;
            }
        }

    }


    /// <summary>
    /// Key lookups ignore case using ordinal comparison. The same key may hold several values, as
    /// NameValueCollection allows.
    /// </summary>
    [Serializable]
    public class HttpValueCollection : NameValueCollection
    {

        #region Construction

        internal HttpValueCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        internal HttpValueCollection(int capacity)
            : base(capacity, StringComparer.OrdinalIgnoreCase)
        {
        }

        protected HttpValueCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Fills the collection before applying readOnly, because adding to a read-only
        /// NameValueCollection throws. A null or empty string gives an empty collection.
        /// </summary>
        internal HttpValueCollection(String str, bool readOnly, bool urlencoded, Encoding encoding)
            : base(StringComparer.OrdinalIgnoreCase)
        {

            if (!String.IsNullOrEmpty(str))
                FillFromString(str, urlencoded, encoding);

            IsReadOnly = readOnly;

        }

        #endregion

        #region FIll

        /// <summary>
        /// Adds the raw text without decoding.
        /// </summary>
        internal void FillFromString(String s)
        {
            FillFromString(s, false, null);
        }

        /// <summary>
        /// Scans each '&amp;'-separated segment. ti marks only the first '=', so "a=b=c" gives name
        /// "a" and value "b=c". A segment with no '=' is stored with a null name, e.g. "x" gives
        /// (null, "x").
        /// </summary>
        internal void FillFromString(String s, bool urlencoded, Encoding encoding)
        {
            int l = (s != null) ? s.Length : 0;
            for (Int32 i = 0; i < l; ) {
                int si = i;
                int ti = -1;
                while (i < l) {
                    char ch = s[i];

                    if (ch == '=') {
                        if (ti < 0)
                            ti = i;
                    }
                    else if (ch == '&') {
                        break;
                    }

                    i++;
                }

                String name = null;
                String value = null;
                if (ti >= 0) {
                    name = s.Substring(si, ti-si);
                    value = s.Substring(ti+1, i-ti-1);
                }
                else {
                    value = s.Substring(si, i-si);
                }
                if (urlencoded)
                    base.Add(UrlDecode(name, encoding), UrlDecode(value, encoding));
                else
                    base.Add(name, value);

                // A trailing '&' adds one more entry with a null name and an empty value. For
                // example, "a=1&" yields (a, "1") and (null, ""). The i++ that follows ends the
                // loop.
                if (i == l-1 && s[i] == '&')
                    base.Add(null, String.Empty);
                i++;
            }
        }

        /// <summary>
        /// Null passes through, so segments without '=' keep a null name after decoding.
        /// </summary>
        private string UrlDecode(string str, Encoding encoding) {
            if (str == null)
                return null;
            // '+' is first turned into a space; UnescapeDataString then decodes percent escapes
            // as UTF-8.
            return System.Uri.UnescapeDataString(str.Replace('+', ' '));
        }

        #endregion

        #region Settings

        /// <summary>
        /// Later Add or Remove calls on the collection throw once this is set.
        /// </summary>
        internal void MakeReadOnly()
        {
            IsReadOnly = true;
        }

        internal void MakeReadWrite()
        {
            IsReadOnly = false;
        }

        /// <summary>
        /// Removes every entry; on a read-only collection the underlying Clear throws.
        /// </summary>
        internal void Reset()
        {
            Clear();
        }

        #endregion

    }

}
