/*
 * Hosts an IPC remoting server for the current process and decides when it has nothing left to
 * serve. The process serves only when launched with an "embedding" switch, and a "port:" switch
 * value then names the IPC channel. Two counters share the state: refCount for live objects and
 * lockCount for explicit locks. Whenever either one drops to zero while the other is already zero,
 * OnLastRelease unregisters the channel, disposes the GC timer and raises LastRelease. Delayed
 * decrements run from one-shot timers, so the server can stay up for a while after its last
 * release.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Collections.Generic;

namespace Syromex.AppFramework.Remoting
{
    public static class RemotingServer
    {
        /// <summary>
        /// Guards channel teardown, refCount updates and the lazy creation of the service instance.
        /// </summary>
        static private readonly object syncObject = new object();

        static private IpcServerChannel serverchannel;
        static private RemotingServerService service;
        static int refCount = 0;
        static int lockCount = 0;
        static Timer gcTimer;
        /// <summary>
        /// Keeps each delayed-unlock timer referenced until it has fired.
        /// </summary>
        static List<Timer> unLockTimer = new List<Timer>();

        public static void GarbageCollect(Object stateInfo)
        {
        }

        public static void RegisterServerChannel(string portName)
        {
            // Registration happens at most once per process, so later calls keep the first port
            // name.
            if (serverchannel != null)
                return;

            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            provider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;

            // A null or empty port name is replaced by a fresh GUID, so the channel still gets a
            // unique name.
            if (string.IsNullOrEmpty(portName)) portName = Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(RemotingConfiguration.ApplicationName)) RemotingConfiguration.ApplicationName = "WAF";

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                System.Collections.Hashtable props = new System.Collections.Hashtable();
                props["name"] = "ipc server";
                props["portName"] = portName;
                // Limits pipe access to the account that is running this process.
                props["authorizedGroup"] = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                serverchannel = new IpcServerChannel(props, provider);
            }
            else
            {
                // Mono's channel drops the "name" property; its Unix socket has no group to authorize.
                serverchannel = new IpcServerChannel("ipc server", portName, provider);
            }
            // Passing false registers the channel without requiring channel security.
            ChannelServices.RegisterChannel(serverchannel, false);
        }

        // return value TRUE = start as remoting server
        public static bool Initialize(string serverChannelName, int delayExitTime)
        {
            bool serving = RunAsRemotingServer();
            if (serving)
                RegisterServerChannel(serverChannelName);

            return serving;
        }

        public static void Initialize(int delayExitTime)
        {
            String portName;
            // For example, "/port:abc" gives portName "abc". Without the switch nothing is
            // registered, even if "embedding" is present.
            if (FindSwitch("port:", out portName))
            {
                Initialize(portName, delayExitTime);
            }
        }

        public static void InitializeFactories()
        {
            // The default delay is 20000 ms.
            InitializeFactories(20000);
        }

        public static void InitializeFactories(int delayExitTime)
        {
        }

        public static bool RunAsRemotingServer()
        {
            String embeddingFlag;
            return FindSwitch("embedding", out embeddingFlag);
        }

        public static void CleanUp()
        {
            lock (syncObject)
            {
                if (serverchannel != null)
                {
                    // Listening stops before the channel is unregistered. Setting the field to
                    // null afterwards lets RegisterServerChannel register again.
                    serverchannel.StopListening(null);
                    ChannelServices.UnregisterChannel(serverchannel);
                    serverchannel = null;
                }
                // The field is copied and nulled before Dispose, so a second CleanUp call does not
                // dispose the timer again.
                var timer = gcTimer;
                if (timer != null)
                {
                    gcTimer = null;
                    timer.Dispose();
                }
            }
        }

        #region Command line switch
        public static bool FindSwitch(string switchName, out string switchValue)
        {
            // A switch may start with '-' or '/' and is matched without regard to case.
            return FindCmdLineSwitch(switchName, new char[] { '-', '/' }, true, out switchValue);
        }

        private static bool FindCmdLineSwitch(string switchName, char[] chars, bool ignoreCase, out string switchValue)
        {
            List<char> switchChars = new List<char>(chars);
            string[] args = Environment.GetCommandLineArgs();
            StringComparison comparison = StringComparison.CurrentCulture;
            if (ignoreCase) comparison = StringComparison.CurrentCultureIgnoreCase;
            foreach (string arg in args)
            {
                if (arg.Length > 0 && switchChars.IndexOf(arg[0]) >= 0)
                {
                    // For example, "-Port:9000" becomes "Port:9000". That matches "port:" as a
                    // prefix, so switchValue is "9000". Because this is a prefix match, the first
                    // argument that starts with the name wins.
                    string value = arg.Substring(1).Trim();
                    if (value.StartsWith(switchName, comparison))
                    {
                        switchValue = value.Substring(switchName.Length);
                        return true;
                    }
                }
            }
            switchValue = string.Empty;
            return false;
        }
        #endregion

        #region Object counter

        public static int CountObject(bool Created, Type type = null)
        {
            int cnt;
            lock (syncObject)
            {
                if (Created)
                {
                    cnt = Interlocked.Increment(ref refCount);
                }
                else
                {
                    cnt = Interlocked.Decrement(ref refCount);
                }
            }
            // The check runs after the lock is released. For example, with lockCount 0 and
            // refCount 1, a release makes cnt 0 and triggers OnLastRelease.
            if (cnt == 0 && lockCount == 0)
            {
                OnLastRelease(EventArgs.Empty);
            }

            return cnt;
        }

        public static int CountFactory(bool Created)
        {
            int cnt = CountObject(Created);
            return cnt;
        }

        /// <summary>
        /// Starts a one-shot timer. When it elapses after msec milliseconds, refCount is
        /// decremented through CountFactory(false).
        /// </summary>
        public static void DelayDecountFactory(int msec)
        {
            System.Timers.Timer tm = new System.Timers.Timer();
            tm.AutoReset = false;
            tm.Interval = msec;
            tm.Start();
            tm.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
        }

        static void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Each one-shot timer disposes itself when it fires.
            System.Timers.Timer tm = (System.Timers.Timer) sender;
            tm.Dispose();
            CountFactory(false);
        }

        private static void OnLastRelease(EventArgs e)
        {
            // The channel is torn down before handlers run, and handlers receive a null sender.
            CleanUp();
            if (LastRelease != null)
                LastRelease(null, e);
        }
        #endregion

        #region lock objects
        public static void Lock()
        {
            // A nonzero lockCount keeps the server alive even when refCount reaches zero.
            Interlocked.Increment(ref lockCount);
        }

        public static void UnLock(int delaymsec = 0)
        {
            if (delaymsec > 0)
            {
                // The due time is delaymsec and the period is Infinite, so the callback runs
                // exactly once.
                unLockTimer.Add(new Timer(UnLockServerProc, delaymsec, delaymsec, Timeout.Infinite));
                return;
            }
            UnLockServer();
        }

        private static void UnLockServerProc(object state)
        {
            UnLockServer();
        }

        private static void UnLockServer()
        {
            // Mirrors the check in CountObject: the server is released only when both counters are
            // zero.
            int cnt = Interlocked.Decrement(ref lockCount);
            if (cnt == 0 && refCount == 0)
            {
                OnLastRelease(EventArgs.Empty);
            }
        }
        #endregion

        public static IRemotingServer ServerInstance
        {
            get 
            {
                IRemotingServer retValue;
                lock (syncObject)
                {
                    // Creates a single shared instance on first access; every later caller gets
                    // the same object.
                    if (service == null)
                        service = new RemotingServerService();
                    retValue = service;
                }
                return retValue;
            }
        }

        /// <summary>
        /// 服务端的实际实例化个数
        /// </summary>
        public static int RefCount
        {
            // Returns the current count without taking the lock.
            get { return refCount; }
        }

        /// <summary>
        /// Raised once both counters have drained, after CleanUp has run.
        /// </summary>
        public static event EventHandler LastRelease;
    }
}
