/*
 * Runs the process-wide side of an out-of-process COM server. Initialize checks the command line
 * for an embedding switch, registers every factory in the static ComClassManager and starts a
 * timer that forces garbage collection at a fixed interval, and CleanUp disposes the factories and
 * the timer. Objects and factory locks report through CountObject, which keeps an interlocked
 * reference count and a list of tracked ComObject instances. When the count falls to zero,
 * CountObject raises LastRelease and then Exit, and Exit fires at most once per process. Quit
 * disposes the tracked objects and can end the process, and the Register methods write AppID
 * entries under HKEY_CLASSES_ROOT.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel.Design.Serialization;
using Microsoft.Win32;
using System.Threading;
using Syromex.AppFramework.Common;
using Debug = System.Diagnostics.Debug;
using Trace = System.Diagnostics.Trace;
using Debugger = System.Diagnostics.Debugger;
namespace Syromex.AppFramework.COM
{
    static class ComServer
    {
        /// <summary>
        /// Written as the ROTFlags value by RegisterApp.
        /// </summary>
        const int ROTREGFLAGS_ALLOWANYCLIENT = 0x1;
        static ComClassManager classManager = new ComClassManager();
        /// <summary>
        /// Changed only through Interlocked in CountObject; Quit and RefCount read it directly.
        /// </summary>
        static int refCount;
        static Timer gcTimer;
        /// <summary>
        /// Set once by OnExit and never cleared, so Exit handlers run at most once.
        /// </summary>
        static bool exitcalled;
        /// <summary>
        /// Set while Quit runs to block re-entry; it is cleared at the end of Quit or when
        /// CountObject records a new reference, which stops Quit from forcing an exit.
        /// </summary>
        static bool isquiting = false;
        static EventHandler lastRelease;
        static EventHandler exit;

        static public event EventHandler LastRelease
        {
            // Compare-and-swap loop: it combines with the value last read and retries if another
            // thread replaced the field meanwhile, so no concurrent subscription is lost.
            add
            {
                EventHandler handler;
                EventHandler initialHandler = lastRelease;  // 读取一次多线程共享变量
                do
                {
                    handler = initialHandler;
                    EventHandler desired = (EventHandler)Delegate.Combine(handler, value);
                    initialHandler = Interlocked.CompareExchange<EventHandler>(ref lastRelease, desired, handler);
                } while (initialHandler != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler initialHandler = lastRelease;
                do
                {
                    handler = initialHandler;
                    EventHandler desired = (EventHandler)Delegate.Remove(handler, value);
                    initialHandler = Interlocked.CompareExchange<EventHandler>(ref lastRelease, desired, handler);
                } while (initialHandler != handler);
            }
        }

        static public event EventHandler Exit
        {
            // Same compare-and-swap pattern as LastRelease, applied to the exit field.
            add
            {
                EventHandler handler;
                EventHandler initialHandler = exit;
                do
                {
                    handler = initialHandler;
                    EventHandler desired = (EventHandler)Delegate.Combine(handler, value);
                    initialHandler = Interlocked.CompareExchange(ref exit, desired, handler);
                } while (initialHandler != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler initialHandler = exit;
                do
                {
                    handler = initialHandler;
                    EventHandler desired = (EventHandler)Delegate.Remove(handler, value);
                    initialHandler = Interlocked.CompareExchange<EventHandler>(ref exit, desired, handler);
                } while (initialHandler != handler);
            }
        }

        /// <summary>
        /// Timer callback; stateInfo is not used.
        /// </summary>
        public static void GarbageCollect(object stateInfo)
        {
            GC.Collect();
        }

        public static bool CheckAsComServer()
        {
            string switchValue;
            // Matching is case-insensitive and by prefix, so "-Embedding" and "/embedding" both
            // count.
            bool isComServer = FindSwitch("embedding", out switchValue);
            return isComServer;
        }

        public static void InitializeComServer()
        {
            // Default interval of 20000 ms.
            InitializeComServer(20000);
        }

        public static void InitializeComServer(int delayExitTime)
        {

            // Factories are registered in the order they were constructed.
            foreach (ComObjectFactory factory in ComClassManager.FactoryList)
            {
                factory.RegisterClassObject();
            }
            // Calling this again replaces the earlier timer instead of running a second one.
            if (gcTimer != null)
            {
                gcTimer.Dispose();
            }
            // Due time and period are both delayExitTime: with the default, the first collection
            // runs after 20 s and then every 20 s.
            gcTimer = new System.Threading.Timer(
                new TimerCallback(GarbageCollect),
                null,
                delayExitTime,
                delayExitTime);
        }

        public static bool Initialize(int delayExitTime)
        {
            // Factories are registered whether or not the switch was found; the result only
            // reports it.
            bool ret = CheckAsComServer();
            InitializeComServer(delayExitTime);
            return ret;
        }

        public static bool Initialize()
        {
            return Initialize(20000);
        }

        public static void CleanUp()
        {
            // The factory list is not cleared and gcTimer is not set to null here.
            foreach (ComObjectFactory factory in ComClassManager.FactoryList)
            {
                factory.Dispose();
            }
            if (gcTimer != null)
            {
                gcTimer.Dispose();
            }
        }

        private static bool FindSwitch(string switchName, out string switchValue)
        {
            return FindCmdLineSwitch(switchName, new char[] { '-', '/' }, true, out switchValue);
        }

        private static bool FindCmdLineSwitch(string switchName, char[] chars, bool ignoreCase,
               out string switchValue)
        {
            // Look for the "switchName" option on the command line. Switches may be
            // preceded by a '/' or a '-', and the string given as switchName must follow
            // this character exactly. The comparison for switchname is case insensitive.
            //
            // e.g: To see if the switch -embedding or /embedding is present call:
            //             FindSwitch("Embedding", split args, out unused);
            //
            // For switches of the form /switchName:value or /switchName=value, the value
            // of the switch is returned in switchValue. e.g. for the switch /UserName:Fred
            // Call was: FindCmdLineSwitch("Username", new char[] {'-', '/'}, true, out switchValue)
            // and switchValue would be set to "Fred".
            List<char> switchChars = new List<char>(chars);

            string[] args = Environment.GetCommandLineArgs();
            StringComparison cmp = StringComparison.CurrentCulture;
            if (ignoreCase)
            {
                cmp = StringComparison.CurrentCultureIgnoreCase;
            }

            foreach (string arg in args)
            {
                if (arg.Length > 0 && switchChars.IndexOf(arg[0]) >= 0)
                {
                    // The value keeps whatever follows the name, separator included:
                    // "/UserName:Fred" gives ":Fred", "-Embedding" gives an empty string, and
                    // "-EmbeddingX" also matches, giving "X".
                    string option = arg.Substring(1).Trim();
                    if (option.StartsWith(switchName, cmp))
                    {
                        // we found the value. It might be an empty string though...
                        switchValue = option.Substring(switchName.Length);
                        return true;
                    }
                }
            }
            switchValue = string.Empty;
            return false;
        }

        public static void RegisterApp(Guid appId, string appName, bool dllSurrogate, bool runAsInteractiveUser)
        {
            // The "B" format wraps the GUID in braces; CreateSubKey opens the key if it already
            // exists.
            using (RegistryKey appidkey = Registry.ClassesRoot.CreateSubKey("AppID\\" + appId.ToString("B")))
            {
                appidkey.SetValue(string.Empty, appName);

                // When not running as the interactive user, RunAs is still written, as an empty
                // string.
                string runas = string.Empty;

                if (runAsInteractiveUser) //默认当前登录用户下创建
                {
                    // the default is running as the interactive user (current logged-in user)
                    runas = "Interactive User";
                }

                appidkey.SetValue("RunAs", runas);

                if (dllSurrogate)  //dll创建点存在此值
                {
                    appidkey.SetValue("DllSurrogate", string.Empty);
                }
                else
                {
                    // false means no exception if the value is absent.
                    appidkey.DeleteValue("DllSurrogate", false);
                }

                int bitness;

                // A 4-byte IntPtr means a 32-bit process, which writes 2; a 64-bit process writes
                // 3.
                if (Marshal.SizeOf(typeof(IntPtr)) <= 4)
                    bitness = 2;
                else
                    bitness = 3;

                appidkey.SetValue("PreferredServerBitness", bitness);

                // Allow any user to initialize security (equivalent to adding CoInitializeSecurity( RPC_C_AUTHN_LEVEL_PKT,
                //  Impersonation level of RPC_C_IMP_LEVEL_IMPERSONATE, allow any client.
                appidkey.SetValue("ROTFlags", ROTREGFLAGS_ALLOWANYCLIENT);
            }
        }

        public static void RegisterAppService(Guid appId, string serviceName)
        {
            string appIdKeyName = "AppID\\" + appId.ToString("B");
            try
            {
                // The whole key is deleted first so values left by RegisterApp do not remain; any
                // failure, such as a missing key, is ignored.
                Registry.ClassesRoot.DeleteSubKeyTree(appIdKeyName);
            }
            catch { }

            using (RegistryKey appidkey = Registry.ClassesRoot.CreateSubKey(appIdKeyName))
            {
                appidkey.SetValue(string.Empty, serviceName);
                // LocalService names the Windows service that COM starts for this AppID.
                appidkey.SetValue("LocalService", serviceName);
            }
        }

        /// <summary>
        /// Errors such as a missing key are ignored.
        /// </summary>
        public static void UnRegisterAppService(Guid appId)
        {
            string appIdKeyName = "AppID\\" + appId.ToString("B");
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(appIdKeyName);
            }
            catch { }
        }

        public static bool Quit(bool forceQuit)
        {
            Trace.WriteLine("ComServer Quit");
            // A call made while a Quit is in progress does nothing, and the method returns true in
            // every case.
            if (!isquiting)
            {
                isquiting = true;

                GC.Collect();

                // Iterates a copy, so the list can change while objects are disposed without
                // breaking the loop.
                foreach (var comObject in countedObjects.ToArray())
                {
                    comObject.Dispose();
                }

                // Snapshot of the count: the forced exit below happens only if no reference
                // changed and no new reference cleared isquiting while Exit handlers ran.
                int refCountTmp = refCount;

                var gct = gcTimer;
                if (gct != null)
                {
                    gcTimer = null;
                    gct.Dispose();
                }
                if (!exitcalled)
                    OnExit(EventArgs.Empty);
                // Example: with forceQuit true, refCount 2 before and after the Exit handlers, and
                // isquiting still set, the process ends with code -1.
                if (forceQuit && refCountTmp == refCount && isquiting)
                {
                    Trace.WriteLine("OnComServer Force Quit");
                    Environment.Exit(-1);
                }

                // Reached only when the process was not force-exited.
                isquiting = false;
            }
            return true;
        }

        public static ComClassManager ComClassManager
        {
            get { return classManager; }
        }

        public static int RefCount
        {
            get { return refCount; }
        }

        public static int CountObject(bool Created)
        {
            return CountObject(null, Created);
        }

        static List<ComObject> countedObjects = new List<ComObject>();

        public static int CountObject(ComObject comObject, bool Created)
        {
            int cRef;
            if (Created)
            {
                //外部通过AddRef产生新的引用
                isquiting = false;
                if (comObject != null)
                    countedObjects.Add(comObject);
                cRef = Interlocked.Increment(ref refCount);
            }
            else
            {
                EventArgs e = new EventArgs();
                if (comObject != null)
                    countedObjects.Remove(comObject);
                cRef = Interlocked.Decrement(ref refCount);
                if (cRef == 0) //取消外部引用或客户端关闭
                {
                    // LastRelease handlers run before Exit; Exit goes through OnExit, so it fires
                    // only the first time the count reaches zero.
                    OnLastRelease(e);
                    OnExit(e);
                }
            }
            return cRef;
        }

        public static int CountFactory(bool Created)
        {
            // Factory locks share the same counter as live objects.
            int cRef = CountObject(Created);
            return cRef;
        }

        private static void OnLastRelease(EventArgs e)
        {
            // Copied to a local so that an unsubscribe on another thread cannot null it between
            // the check and the call; the sender is always null.
            EventHandler handler = lastRelease;
            if (handler != null)
                handler(null, e);
        }

        private static void OnExit(EventArgs e)
        {
            // Once exitcalled is set, Exit never fires again, including from Quit.
            if (!exitcalled)
            {
                exitcalled = true;
                EventHandler handler = exit;
                if (handler != null)
                    handler(null, e);
            }
        }
    }
}
