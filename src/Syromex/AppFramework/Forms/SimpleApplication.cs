using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Forms
{
    public static class SimpleApplication
    {

        /// <summary>
        /// Never reset once set, so Run returns immediately on any later call.
        /// </summary>
        static bool terminated;
        /// <summary>
        /// This is the thread Exit posts to. It is 0 until Initialize or Run has been called on the
        /// loop thread.
        /// </summary>
        static int mainThreadId;

        private static string executablePath;
        private static string modulePath;
        private static string startupPath;
        private static string companyName;
        private static string productName;
        private static object appFileVersion;
        private static string productVersion;

        // The main assembly type for the application
        private static Type mainType; 

        /// <summary>
        /// Guards the lazy setup of mainType, appFileVersion and the name and version fields.
        /// CompanyName calls ProductName and GetAppMainType while holding it, which works because
        /// Monitor locks are reentrant on the same thread.
        /// </summary>
        private static object internalSyncObject = new object(); // just a private object as a threading lock



        #region Events

        /// <summary>
        /// Call this on the thread that pumps messages when HandleMessage is used instead of Run.
        /// </summary>
        public static void Initialize()
        {
            mainThreadId = AppNativeMethods.GetCurrentThreadId();
        }

        /// <summary>
        /// Handles at most one message per call and returns false only for the quit message that
        /// Exit posts; otherwise it returns true. When the queue is empty it raises Idle and then
        /// blocks in WaitMessage until something arrives, so Run never spins.
        /// </summary>
        static bool PumpMessage()
        {
            AppNativeMethods.MSG msg = new AppNativeMethods.MSG();

            // With flags 0, PeekMessage only tests for a message and leaves it queued. The
            // GetMessageW or GetMessageA call below then removes that same message in the window's
            // character set.
            if (AppNativeMethods.PeekMessage(ref msg, AppNativeMethods.NullHandleRef, 0, 0, 0))
            {

                // Thread messages have no hwnd and take the ANSI path. A Unicode window has its
                // messages fetched and dispatched with the W functions so its window procedure
                // gets them in the character set it was registered with.
                bool unicodeWindow = (msg.hwnd != IntPtr.Zero && AppNativeMethods.IsWindowUnicode(new HandleRef(null, msg.hwnd)));
                if (unicodeWindow)
                {
                    AppNativeMethods.GetMessageW(ref msg, AppNativeMethods.NullHandleRef, 0, 0);
                }
                else
                {
                    AppNativeMethods.GetMessageA(ref msg, AppNativeMethods.NullHandleRef, 0, 0);
                }

                // PostThreadMessage with WM_QUIT causes GetMessage (unicode or ansi) to return 0 
                // for any message pump loop (GetMessage() != 0).  The main loop will exit 
                // regardless of the hwnd of the quit message.  PeekMessage can return FALSE 
                // even if WM_QUIT was posted - this results in a busy loop.
                if (msg.message == 18)
                {
                    // The flag is set here too, so Run also stops when the quit message was posted
                    // by something other than Exit.
                    terminated = true;
                    return false;
                }

                // Key messages must pass through TranslateMessage before dispatch for character
                // messages to be generated.
                AppNativeMethods.TranslateMessage(ref msg);
                // An exception from a window procedure is passed to ThreadException and the loop
                // keeps running. With no subscriber the exception is dropped.
                try
                {
                    if (unicodeWindow)
                    {
                        AppNativeMethods.DispatchMessageW(ref msg);
                    }
                    else
                    {
                        AppNativeMethods.DispatchMessageA(ref msg);
                    }
                }
                catch (System.Exception e)
                { 
                    OnThreadException(e); 
                }

            }
            else
            {

                OnIdle(EventArgs.Empty);
                AppNativeMethods.WaitMessage();

            }
            return true;
        }

        /// <summary>
        /// Can be called from any thread. Setting the flag alone would not wake a thread blocked in
        /// WaitMessage; posting the message to mainThreadId does.
        /// </summary>
        public static void Exit()
        {
            terminated = true;
            AppNativeMethods.PostThreadMessage(mainThreadId, 18, 0, 0);
        }

        /// <summary>
        /// The result of PumpMessage is discarded, so a quit message is not reported to the caller.
        /// </summary>
        public static void HandleMessage()
        {
            PumpMessage();
        }

        public static void Run()
        {
            mainThreadId = AppNativeMethods.GetCurrentThreadId();
            while (!terminated)
            {
                PumpMessage();
            }
        }
        /// <summary>
        /// Handlers run on the loop thread with Thread.CurrentThread as the sender.
        /// </summary>
        public static void OnThreadException(Exception e)
        { 
            // The delegate is copied to a local so an unsubscribe on another thread between the
            // check and the call cannot leave it null.
            ThreadExceptionEventHandler threadExceptionHandler = ThreadException;
            if (threadExceptionHandler != null)
            {
                threadExceptionHandler(Thread.CurrentThread, new ThreadExceptionEventArgs(e));
            }
        }
        public static void OnIdle(EventArgs e)
        {
            EventHandler handler = Idle;
            if (handler != null) handler(Thread.CurrentThread, e);
        }
        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// The PathDiscovery assert covers only GetFullPath and is reverted in finally, so it never
        /// extends to the caller's frames.
        /// </summary>
        internal static string UnsafeGetFullPath(string fileName)
        {

            string fullPath = fileName;
            new FileIOPermission(PermissionState.None) { AllFiles = FileIOPermissionAccess.PathDiscovery }.Assert();
            try
            {
                fullPath = Path.GetFullPath(fileName);
            }
            finally
            {
                FileIOPermission.RevertAssert();
            }
            return fullPath;

        }

        /// <summary>
        /// Loaded once under the lock from the entry type's module. When there is no entry assembly
        /// it falls back to ExecutablePath.
        /// </summary>
        private static FileVersionInfo GetAppFileVersionInfo()
        {
            lock (internalSyncObject)
            {

                if (appFileVersion == null)
                {

                    Type mainType = GetAppMainType();

                    if (mainType != null)
                    {

                        new FileIOPermission(PermissionState.None) { AllFiles = FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery}.Assert();
                        try
                        {
                            appFileVersion = FileVersionInfo.GetVersionInfo(mainType.Module.FullyQualifiedName);
                        } 
                        finally
                        {
                            FileIOPermission.RevertAssert();    
                        }

                    } else {
						appFileVersion = FileVersionInfo.GetVersionInfo(ExecutablePath);
					}
                }

            }

            return (FileVersionInfo)appFileVersion;

        }

        /// <summary>
        /// Stays null when there is no entry assembly, so in that case it is looked up again on
        /// every call.
        /// </summary>
        private static Type GetAppMainType()
        {

            lock (internalSyncObject)
            {

                if (mainType == null)
                {
                    // Get the entry assembly for the application
                    Assembly asm = Assembly.GetEntryAssembly();

                    // Get the main type in that assembly
                    if (asm != null)
                    {
                        // EntryPoint is the Main method; ReflectedType is the class that declares
                        // it.
                        mainType = asm.EntryPoint.ReflectedType;
                    }
                }

            }

            return mainType;

        }

        #endregion



        #region Properties / Methods relating to paths

        // Gets the local path (with fragment) of a file url
        public static string GetLocalPath(string fileName)
        {

            Uri uri = new Uri(fileName);
            return uri.LocalPath + uri.Fragment;

        }

        // The directory path of the application executable
        public static string StartupPath
        {

            get
            {
               
                // Initialize if necessary
                if (startupPath == null)
                {
                    StringBuilder sb = new StringBuilder(260); // MAX_PATH = 260
                    // A null module handle names the process executable, not this library. Paths
                    // longer than the 260-character buffer come back truncated.
                    AppNativeMethods.GetModuleFileName(AppNativeMethods.NullHandleRef, sb, sb.Capacity);

                    startupPath = Path.GetDirectoryName(sb.ToString());
                }

                // Demand FileIOPermission
                new FileIOPermission(FileIOPermissionAccess.PathDiscovery, startupPath).Demand();

                return startupPath;
            }

        }

        // The file path of the application assembly file (.exe)
        public static string ExecutablePath
        {

            get
            {

                if (executablePath == null)
                {

                    Assembly entryAssembly = Assembly.GetEntryAssembly();

                    if (entryAssembly == null)
                    {
                        StringBuilder sb = new StringBuilder(260);
                        AppNativeMethods.GetModuleFileName(AppNativeMethods.NullHandleRef, sb, sb.Capacity);

                        executablePath = UnsafeGetFullPath(sb.ToString());
                    }
                    else
                    {
                        
                        // EscapedCodeBase is a URI. For the file scheme a local path is recovered
                        // from it; for any other scheme the URI text itself is returned.
                        string uri = entryAssembly.EscapedCodeBase;
                        Uri exeUri = new Uri(uri);

                        // If the scheme is file: use the local path
                        if (exeUri.Scheme == Uri.UriSchemeFile)
                        {
                            executablePath = GetLocalPath(uri);
                        }
                        else
                        {
                            executablePath = exeUri.ToString();
                        }
                    }

                }

                // If we have an executable path that is a file, demand our IO permission on it
                Uri pathUri = new Uri(executablePath);
                // The demand runs on every access, not only the first, and only for file paths.
                if (pathUri.Scheme == Uri.UriSchemeFile)
                {
                    new FileIOPermission(FileIOPermissionAccess.PathDiscovery, executablePath).Demand();
                }

                return executablePath;

            }

        }

        // The file path of the assembly file (.dll)
        public static string ModulePath
        {

            // GetExecutingAssembly returns the assembly that contains this class, not the entry
            // executable.
            get
            {

                if (modulePath == null)
                {

                    Assembly entryAssembly = Assembly.GetExecutingAssembly();

                    if (entryAssembly == null)
                    {
                        StringBuilder sb = new StringBuilder(260);
                        AppNativeMethods.GetModuleFileName(AppNativeMethods.NullHandleRef, sb, sb.Capacity);

                        executablePath = UnsafeGetFullPath(sb.ToString());
                    }
                    else
                    {
                        
                        string uri = entryAssembly.EscapedCodeBase;
                        Uri exeUri = new Uri(uri);

                        // If the scheme is file: use the local path
                        if (exeUri.Scheme == Uri.UriSchemeFile)
                        {
                            modulePath = GetLocalPath(uri);
                        }
                        else
                        {
                            modulePath = exeUri.ToString();
                        }
                    }

                }

                // If we have an executable path that is a file, demand our IO permission on it
                Uri pathUri = new Uri(modulePath);
                if (pathUri.Scheme == Uri.UriSchemeFile)
                {
                    new FileIOPermission(FileIOPermissionAccess.PathDiscovery, modulePath).Demand();
                }

                return modulePath;

            }

        }

        #endregion



        #region Properties relating to the application

        // The Company Name for the application (Read-only)
        public static string CompanyName
        {

            // Fallback order: AssemblyCompanyAttribute, then the file version CompanyName, then
            // the first namespace segment of the entry type, then ProductName. An empty attribute
            // counts as missing. Example: a namespace of "Foo.Bar.Baz" gives "Foo".
            get
            {

                lock (internalSyncObject)
                {

                    if (companyName == null)
                    {

                        // Initialize using the AssemblyCompanyAttribute for the entry assembly
                        Assembly asm = Assembly.GetEntryAssembly();

                        if (asm != null)
                        {

                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                            if (attrs != null && attrs.Length > 0)
                            {
                                companyName = ((AssemblyCompanyAttribute)attrs[0]).Company;
                            }

                        }

                        // If the company name is not initialized, go to the FileVersionInfo
                        if (companyName == null || companyName.Length == 0)
                        {

                            companyName = GetAppFileVersionInfo().CompanyName;

                            // Trim the name if one was found
                            if (companyName != null)
                            {
                                companyName = companyName.Trim();
                            }

                        }

                        // If the company name is still not initialized,
                        // use the root namespace of the application
                        if (companyName == null || companyName.Length == 0)
                        {

                            Type mainType = GetAppMainType();

                            if (mainType != null)
                            {

                                // Get first part of namespace
                                string ns = mainType.Namespace;
                                if (!String.IsNullOrEmpty(ns))
                                {
                                    // If a nested namespace, truncate it
                                    int firstIndex = ns.IndexOf(".");
                                    if (firstIndex != -1)
                                    {
                                        companyName = ns.Substring(0, firstIndex);
                                    }
                                    else
                                    {
                                        companyName = ns;
                                    }
                                }
                                else
                                {
                                    // ProductName takes the same lock again on this thread.
                                    companyName = ProductName;
                                }

                            }

                        }

                    }

                }

                return companyName;

            }

        }

        // The Product Name for the application (Read-only)
        public static string ProductName
        {

            // Fallback order: AssemblyProductAttribute, then the file version ProductName, then
            // the last namespace segment, then the type name. Example: "Foo.Bar.Baz" gives "Baz".
            // A trailing dot, as in "Foo.", keeps the whole namespace.
            get
            {

                lock (internalSyncObject)
                {

                    if (productName == null)
                    {

                        // Initialize using the AssemblyProductNameAttribute for the entry assembly
                        Assembly asm = Assembly.GetEntryAssembly();

                        if (asm != null)
                        {

                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                            if (attrs != null && attrs.Length > 0)
                            {
                                productName = ((AssemblyProductAttribute)attrs[0]).Product;;
                            }

                        }

                        // If the product name is not initialized, go to the FileVersionInfo
                        if (productName == null || productName.Length == 0)
                        {

                            productName = GetAppFileVersionInfo().ProductName;

                            // Trim the name if one was found
                            if (productName != null)
                            {
                                productName = productName.Trim();
                            }

                        }

                        // If the product name is still not initialized,
                        // use the trimmed root namespace of the application
                        if (productName == null || productName.Length == 0)
                        {

                            Type mainType = GetAppMainType();

                            if (mainType != null)
                            {

                                // Truncate the namespace into the Name
                                string ns = mainType.Namespace;

                                if (!String.IsNullOrEmpty(ns))
                                {
                                    // If a nested namespace, take only the last part.
                                    int lastIndex = ns.LastIndexOf(".");
                                    // The second test keeps a namespace that ends in '.' from
                                    // producing an empty name.
                                    if (lastIndex != -1 && lastIndex < ns.Length - 1)
                                    {
                                        productName = ns.Substring(lastIndex + 1);
                                    }
                                    else
                                    {
                                        productName = ns;
                                    }
                                }
                                else
                                {
                                    productName = mainType.Name;
                                }

                            }

                        }

                    }

                }

                return productName;

            }

        }

        // The File Version of the Product for the application (Read-only)
        public static string ProductVersion
        {

            get
            {

                lock (internalSyncObject)
                {

                    if (productVersion == null)
                    {

                        // Initialize using the AssemblyInformationalVersionAttribute for the entry assembly
                        Assembly asm = Assembly.GetEntryAssembly();
                        if (asm != null)
                        {

                            object[] attrs = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

                            if (attrs != null && attrs.Length > 0)
                            {
                                productVersion = ((AssemblyInformationalVersionAttribute)attrs[0]).InformationalVersion;
                            }

                        }

                        // If the product version is not initialized, go to the FileVersionInfo
                        if (productVersion == null || productVersion.Length == 0)
                        {

                            productVersion = GetAppFileVersionInfo().ProductVersion;

                            // Trim the version if one was found
                            if (productVersion != null)
                            {
                                productVersion = productVersion.Trim();
                            }

                        }

                        // If the ProductVersion is still not initialized, set it to "1.0.0.0"
                        if (productVersion == null || productVersion.Length == 0)
                        {
                            productVersion = "1.0.0.0";
                        }

                    }

                }

                return productVersion;

            }

        } // ProductVersion

        #endregion



        #region Events

        // ThreadException : raised when dispatching a message throws an exception
        public static event ThreadExceptionEventHandler ThreadException;

        // Idle Event, called when the message loop is about to block
        public static event EventHandler Idle;

        #endregion

    }
}
