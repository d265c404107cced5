/*
 * Keeps per-user counts of how often each app id has been launched and how often each tip has been
 * shown, and stores both lists in one JSON document that JsonFileUtils writes with AES to the
 * configured path. The record singleton reads that file once when it is built. Each RefreshRecord
 * or RefreshTip call rewrites the whole file while holding a lock. TimingNetCheck polls wininet
 * every three seconds until the machine reports a connection, then asks its
 * UserOperationsManagerImp to fetch config. COMHelper writes CLSID registry entries and wraps
 * native COM activation, lookup in the running object table, release and security setup, including
 * activation through the elevation moniker.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Microsoft.Win32;
using Syromex.AppFramework.Common;
using System.Text;
using System.Diagnostics;

namespace Syromex.AppFramework
{
    namespace Services
    {
        /// <summary>
        /// Singleton holding the launch-count and tip-show lists in memory, with Load and Save
        /// moving them to and from the file.
        /// </summary>
        class ProductionUsedRecords
        {
            /// <summary>
            /// Built by the static initializer, so the file is read the first time the type is
            /// used; the private constructor keeps other code from creating a second instance.
            /// </summary>
            static ProductionUsedRecords instance = new ProductionUsedRecords();
            public static ProductionUsedRecords Instance
            {
                get { return instance; }
            }

            /// <summary>
            /// Held only around the file read in Load and the file write in Save; the Refresh
            /// methods, GetTipShowCount and LoadUsedProds read and change the lists outside it.
            /// </summary>
            object SyncObject = new object();

            /// <summary>
            /// One entry per app id as FindRecord matches them, ignoring case; Load drops entries
            /// whose Appid is null or empty.
            /// </summary>
            List<ProductionUsed> usedProds;

            /// <summary>
            /// One entry per tip id; Load skips entries whose TipID is 0.
            /// </summary>
            List<TipShow> tipShows;

            private ProductionUsedRecords()
            {
                // The lists are created before Load so that Load can append to them.
                usedProds = new List<ProductionUsed>();
                tipShows = new List<TipShow>();
                Load();
            }

            /// <summary>
            /// Bumps the count of an existing record or creates one with Count 1, stamps StartTime
            /// with the epoch value of OnlineDateTime.Now, then saves. For example, the first call
            /// for "x" returns Count 1 and the second returns Count 2. The returned object is the
            /// one kept in the list, so the next Save writes any changes a caller makes to it.
            /// </summary>
            public ProductionUsed RefreshRecord(string appid)
            {
                ProductionUsed rec = FindRecord(appid);
                if (rec == null)
                {
                    rec = new ProductionUsed(appid);
                    rec.Count = 1;
                    rec.StartTime = DateTimeUtils.ToEpoch(OnlineDateTime.Now);
                    Production production = (Production)ProductionManager.Instance.GetProduction(ProductionProviderUsage.Normal, appid);
                    usedProds.Add(rec);
                }
                else
                {
                    rec.Count = rec.Count + 1;
                    rec.StartTime = DateTimeUtils.ToEpoch(OnlineDateTime.Now);
                    Production production = (Production)ProductionManager.Instance.GetProduction(ProductionProviderUsage.Normal, appid);
                }
                // A failed save is logged inside Save and not reported here; the record is
                // returned either way.
                Save();
                return rec;
            }

            /// <summary>
            /// Tips are matched by exact TipID. A new tip starts at ShowCount 0 and is incremented
            /// below, so its first call returns 1.
            /// </summary>
            public TipShow RefreshTip(int tipId)
            {
                var tip = tipShows.Find(x => x.TipID == tipId);
                if (tip == null)
                {
                    tip = new TipShow() { TipID = tipId };
                    tipShows.Add(tip);

                }
                tip.ShowCount += 1;
                Save();
                return tip;
            }

            /// <summary>
            /// Reads without creating a record or saving; an unknown tip id gives 0.
            /// </summary>
            public int GetTipShowCount(int tipId)
            {
                var tip = tipShows.Find(x => x.TipID == tipId);
                if (tip != null)
                {
                    return tip.ShowCount;
                }
                return 0;
            }

            /// <summary>
            /// Appends one single-property object per record to arr, keyed by app id with the count
            /// as value, and keeps what arr already holds. For example, records A with 3 and B with
            /// 1 add {"A":3} and {"B":1}.
            /// </summary>
            public void LoadUsedProds(JArray arr)
            {
                foreach (var prod in usedProds)
                {
                    JObject hash = new JObject();
                    hash[prod.Appid] = prod.Count;
                    arr.Add(hash);
                }
            }

            /// <summary>
            /// Linear scan that returns the first record whose Appid matches using
            /// CurrentCultureIgnoreCase, so "Foo" and "foo" share one record. Returns null when
            /// nothing matches.
            /// </summary>
            ProductionUsed FindRecord(string appid)
            {
                foreach (var used in usedProds)
                {
                    if (used.Appid.Equals(appid, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return used;
                    }
                }
                return null;
            }

            /// <summary>
            /// Accepts two layouts: a root object with "TipShowed" and "ProductionUsed" arrays,
            /// which is what Save writes, or a bare array that is read as production records. If
            /// the file is missing, the lists stay empty. Any exception is logged and swallowed, so
            /// entries read before the failure stay in the lists.
            /// </summary>
            bool Load()
            {
                try
                {
                    lock (SyncObject)
                    {
                        string path = Configuration.Config.UsedProductionPath;
                        if (File.Exists(path))
                        {
                            JContainer ret = JsonFileUtils.Load(path, Encoding.UTF8);
                            if (ret != null)
                            {
                                JArray usedPros = null;
                                if (ret is JObject)
                                {
                                    JObject jobj = ret as JObject;

                                    JArray tipShowed = jobj["TipShowed"] as JArray;
                                    if (tipShowed != null)
                                    {

                                        // Each element is cast to JObject. A non-object element
                                        // throws, the outer catch handles it, and the remaining
                                        // entries are not loaded.
                                        foreach (JObject jitem in tipShowed)
                                        {
                                            TipShow item = new TipShow();
                                            item.Load(jitem);
                                            if (item.TipID != 0)
                                            {
                                                tipShows.Add(item);
                                            }                                            
                                        }
                                    }

                                     // If "ProductionUsed" is absent or is not an array, usedPros
                                     // stays null and no launch records load.
                                     usedPros = jobj["ProductionUsed"] as JArray;
                                }
                                else if(ret is JArray)
                                {
                                    usedPros = ret as JArray;
                                }

                                if (usedPros !=null)
                                {
                                    foreach (JObject jitem in usedPros)
                                    {
                                        ProductionUsed item = new ProductionUsed();
                                        item.Load(jitem);
                                        if (!String.IsNullOrEmpty(item.Appid))
                                        {
                                            usedProds.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Syromex.AppFramework.Common.Loger.Write("Load UsedProds Error:", ex);
                }
                return false;
            }

            /// <summary>
            /// Rebuilds the whole document from both lists on each call, so the file matches memory
            /// after a successful save. The root holds the "ProductionUsed" and "TipShowed" arrays
            /// in the shape Load reads. On any exception the error is logged and false is returned.
            /// </summary>
            bool Save()
            {
                bool ret = true;
                try
                {
                    lock (SyncObject)
                    {
                        string path = Configuration.Config.UsedProductionPath;
                        FileInfo finfo = new FileInfo(path);
                        // setting for json
                        JObject rootJObj = new JObject();

                        JArray usedJarr = new JArray();
                        foreach (var used in usedProds)
                        {
                            JObject jobj = new JObject();
                            used.Save(jobj);
                            usedJarr.Add(jobj);
                        }
                        rootJObj.Add("ProductionUsed", usedJarr);

                        // The array variable is reused for the tip list after the launch array has
                        // been attached to the root.
                        usedJarr = new JArray();
                        foreach (var tipShow in tipShows)
                        {
                            JObject jobj = new JObject();
                            tipShow.Save(jobj);
                            usedJarr.Add(jobj);
                        }
                        rootJObj.Add("TipShowed", usedJarr);

                        JsonFileUtils.Save(rootJObj, path, Encoding.UTF8, FileEncryptAlgorithm.AES);
                    }
                }
                catch (Exception ex)
                {
                    ret = false;
                    Syromex.AppFramework.Common.Loger.Write("Save ProductionUsedRecords UsedProds Error:", ex);
                }
                return ret;
            }
        }

        /// <summary>
        /// Runs a one-shot connectivity poll on a thread-pool timer until wininet reports a
        /// connection, then triggers FetchConfig on the given manager.
        /// </summary>
        class TimingNetCheck
        {
            private System.Threading.Timer netTimer;
            private UserOperationsManagerImp Instance;
            public TimingNetCheck(UserOperationsManagerImp ins)
            {
                Instance = ins;
            }
            /// <summary>
            /// Does nothing once netTimer has been set. The field is not cleared after the timer is
            /// disposed, so later calls are ignored too.
            /// </summary>
            public void Check()
            {
                if (netTimer != null)
                {
                    return;
                }
                // The timer is created stopped, then given a due time of 0 with an infinite period,
                // so it fires once at once on a pool thread. Each retry is rescheduled by hand, so
                // callbacks never overlap.
                netTimer = new System.Threading.Timer(new TimerCallback(timer_CheckNet), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                netTimer.Change(0, System.Threading.Timeout.Infinite);
            }

            /// <summary>
            /// Runs on a pool thread. When connected, it fetches config and disposes the timer.
            /// Otherwise it re-arms for one more shot 3000 ms later. For example, a machine that
            /// comes online 7 s after the first check is seen by the shot at about 9 s.
            /// </summary>
            private void timer_CheckNet(object sender)
            {
                int connDescription = 0;

                if (InternetGetConnectedState(ref connDescription, 0))
                {
                    Instance.FetchConfig();
                    netTimer.Dispose();
                }
                else
                {
                    netTimer.Change(3000, System.Threading.Timeout.Infinite);
                }
            }

            /// <summary>
            /// Returns true when the system reports a connection; the flag value written into
            /// connDescription is not read.
            /// </summary>
            [DllImport("wininet.dll")]
            private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);
        }

       /// <summary>
       /// Collection of PowerOnPopUp items exposed as IBubblePop, holding a reference to the
       /// manager that owns it.
       /// </summary>
       class BubblePopCollection : CustomCollection<PowerOnPopUp, IBubblePop>, IBubblePopCollection
        {
            private UserOperationsManagerImp owner;

            public BubblePopCollection(UserOperationsManagerImp owner)
            {
                this.owner = owner;
            }
        }
    }

    namespace COM
    {
        /// <summary>
        /// Static helpers that edit HKEY_CLASSES_ROOT\CLSID\{guid} entries for a CLR type and wrap
        /// native COM calls.
        /// </summary>
        static class COMHelper
        {
            private const int S_OK = 0;
            /// <summary>
            /// LaunchCOMObject returns null instead of throwing when activation fails with this
            /// HRESULT.
            /// </summary>
            private const int ERROR_CANCELLED = unchecked((int)0x800704C7);

            /// <summary>
            /// The shorter overloads fill in an empty AppID, no elevation and the "Both" threading
            /// model.
            /// </summary>
            internal static void RegasmRegisterLocalServer(Type t)
            {
                RegasmRegisterLocalServer(t, Guid.Empty, false);
            }

            internal static void RegasmRegisterLocalServer(Type t, Guid appId, bool elevationEnabled)
            {
                RegasmRegisterLocalServer(t, appId, elevationEnabled, "Both");
            }

            /// <summary>
            /// Opens the type's existing CLSID key for writing, so that key must already exist. If
            /// it does not, OpenSubKey returns null and the calls below throw.
            /// </summary>
            internal static void RegasmRegisterLocalServer(Type t, Guid appId, bool elevationEnabled, string threadingModel)
            {
                GuardNullType(t, "t");

                using (RegistryKey clsidKey = Registry.ClassesRoot.OpenSubKey(
                    "CLSID\\" + t.GUID.ToString("B"), true))
                {
                    // Removing InprocServer32 leaves COM only the LocalServer32 entry written
                    // next. Errors such as the subkey being absent are ignored.
                    try { clsidKey.DeleteSubKeyTree("InprocServer32"); }
                    catch { }

                    using (RegistryKey inprocServerKey = clsidKey.CreateSubKey("LocalServer32"))
                    {
                        // The default value is the path of the executing assembly, which COM
                        // launches as the local server.
                        inprocServerKey.SetValue("", System.Reflection.Assembly.GetExecutingAssembly().Location, RegistryValueKind.String);
                        inprocServerKey.SetValue("ThreadingModel", threadingModel);
                    }

                    // Elevation\Enabled = 1 lets the class be activated through the
                    // "Elevation:Administrator!" moniker that LaunchElevatedCOMObject builds.
                    if (elevationEnabled)
                    {
                        using (RegistryKey elevationKey = clsidKey.CreateSubKey("Elevation"))
                        {
                            elevationKey.SetValue("Enabled", (int)1, RegistryValueKind.DWord);
                        }
                    }

                    // An empty Guid means no AppID value is written.
                    if (appId != Guid.Empty)
                    {
                        clsidKey.SetValue("AppID", appId.ToString("B"));
                    }
                }
            }
            /// <summary>
            /// Reverses the local-server setup by deleting LocalServer32 and keeping the in-process
            /// entry. It also writes IconReference and LocalizedString as "@&lt;assembly
            /// path&gt;,-&lt;id&gt;" resource references into the assembly file.
            /// </summary>
            internal static void RegasmRegisterInprocServer(Type t, Guid appId, bool elevationEnabled)
            {
                GuardNullType(t, "t");

                using (RegistryKey clsidKey = Registry.ClassesRoot.OpenSubKey(
                    "CLSID\\" + t.GUID.ToString("B"), true))
                {
                    string filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    try { clsidKey.DeleteSubKeyTree("LocalServer32"); }
                    catch { }

                    if (elevationEnabled)
                    {
                        using (RegistryKey elevationKey = clsidKey.CreateSubKey("Elevation"))
                        {
                            elevationKey.SetValue("Enabled", (int)1, RegistryValueKind.DWord);
                            elevationKey.SetValue("IconReference", String.Format("@{0},-32512", filename));

                        }
                    }
                    clsidKey.SetValue("LocalizedString", String.Format("@{0},-101", filename));

                    if (appId != Guid.Empty)
                    {
                        clsidKey.SetValue("AppID", appId.ToString("B"));
                    }
                }
            }

            /// <summary>
            /// Unlike the two methods above, this uses CreateSubKey, so the CLSID key is created if
            /// missing. It deletes InprocServer32 and sets AppID but writes no server path.
            /// </summary>
            public static void RegasmRegisterLocalService(Type t, Guid appId)
            {
                GuardNullType(t, "t");

                using (RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey(
                    "CLSID\\" + t.GUID.ToString("B")))
                {
                    string filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    try { clsidKey.DeleteSubKeyTree("InprocServer32"); }
                    catch { }
                    if (appId != Guid.Empty)
                    {
                        clsidKey.SetValue("AppID", appId.ToString("B"));
                    }
                }
            }

            /// <summary>
            /// Deletes the whole CLSID key tree. Failures such as a missing key or denied access
            /// are traced, not thrown.
            /// </summary>
            internal static void RegasmUnregisterLocalServer(Type t)
            {
                GuardNullType(t, "t");
                try
                {
                    string entryName = "CLSID\\" + t.GUID.ToString("B");
                    Registry.ClassesRoot.DeleteSubKeyTree(entryName);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }

            private static void GuardNullType(Type t, string param)
            {
                if (t == null)
                {
                    throw new ArgumentException("The CLR type must be specified.", param);
                }
            }

            #region Helper Methods

            /// <summary>
            /// Null does nothing. IComObjectAlive.Dispose is tried first, then IDisposable, and
            /// errors from either are traced. FinalReleaseComObject in finally runs after either
            /// path; for a non-COM object it throws, and that is ignored. The object must not be
            /// used after this call.
            /// </summary>
            public static void DisposeComObject(object obj)
            {
                if (obj != null)
                {
                    try
                    {
                        // Shut down the remote object
                        IComObjectAlive objAlive = obj as IComObjectAlive;
                        if (objAlive != null)
                        {
                            objAlive.Dispose();
                        }
                        else
                        {
                            System.IDisposable disposable = obj as System.IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("DisposeComObject Error:"+ e.ToString());
                    }
                    finally
                    {
                        // Filthy, but required...it will not unload otherwise
                        try
                        {
                            Marshal.FinalReleaseComObject(obj);
                        }
                        catch { }
                    }
                }
            }


            /// <summary>
            /// Creates a new instance of clsid in the given context with no aggregating outer
            /// object, asking for iid.
            /// </summary>
            public static object CreateInstance(Guid clsid, Guid iid, CLSCTX ctx)
            {
                object result = COMNative.CoCreateInstance(clsid,
                    null, ctx, iid);
                return result;
            }

            /// <summary>
            /// Fetches the object registered for clsid in the running object table and turns any
            /// HRESULT other than S_OK into an exception.
            /// </summary>
            public static object GetActiveObject(Guid clsid)
            {
                object result;
                int hr = COMNative.GetActiveObject(clsid,
                    IntPtr.Zero, out result);
                if (hr != S_OK)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
                return result;
            }

            /// <summary>
            /// The HRESULT is discarded, so callers get no error and must judge success by the
            /// returned object.
            /// </summary>
            public static object GetActiveObjectNoException(Guid clsid)
            {
                object result;
                int hr = COMNative.GetActiveObject(clsid,
                    IntPtr.Zero, out result);
                return result;
            }

            /// <summary>
            /// Adds the specified object to the Running Object Table under the specified Uuid
            /// </summary>
            /// <param name="pUnk">The object to be added</param>
            /// <param name="rclsid">The Uuid to be associated with the object</param>
            /// <param name="dwFlags">ROT Flags</param>
            /// <returns></returns>
            public static int RegisterActiveObject(
                [MarshalAs(UnmanagedType.Interface)]object pUnk,
                [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
                ActiveObjectFlags dwFlags)
            {
                int result = COMNative.RegisterActiveObject(
                    pUnk, rclsid, dwFlags);
                return result;
            }

            /// <summary>
            /// Removes the registration created by RegisterActiveObject
            /// </summary>
            /// <param name="dwRegister">cookie returned by RegisterActiveObject</param>
            /// <param name="lpReserved">Must be NULL</param>
            /// <returns></returns>
            public static int RevokeActiveObject(int dwRegister, IntPtr lpReserved)
            {
                int result = COMNative.RevokeActiveObject(
                    dwRegister, lpReserved);
                return result;
            }

            [return: MarshalAs(UnmanagedType.Interface)]
            public static Object LaunchElevatedCOMObject(IntPtr hwnd, Guid Clsid,
                Guid interfaceID, bool createNew)
            {
                // Forces LOCAL_SERVER and elevation. For createNew false the moniker is
                // "Elevation:Administrator!clsid:{guid}".
                return LaunchCOMObject(hwnd, Clsid, interfaceID,
                    CLSCTX.LOCAL_SERVER, createNew, true);
            }

            [return: MarshalAs(UnmanagedType.Interface)]
            public static Object LaunchCOMObject(IntPtr hwnd, Guid Clsid,
                Guid interfaceID, CLSCTX cls, bool createNew, bool elevation)
            {
                string strGuid = Clsid.ToString("B");
                string moniker;
                // "new:" binds straight to a fresh instance, while "clsid:" binds to the class
                // object.
                string type = (createNew) ? "new" : "clsid";

                if (elevation)
                {
                    moniker = String.Format("Elevation:Administrator!{0}:{1}", type, strGuid);
                }
                else
                {
                    moniker = String.Format("{0}:{1}", type, strGuid);
                }

                // With "clsid:" the bind returns the class object, so IClassFactory is requested
                // here and CreateInstance below produces the interface. With "new:" the wanted
                // interface is requested directly.
                Guid IID_Icf = (createNew) ? interfaceID : typeof(IClassFactory).GUID;

                COMNative.BIND_OPTS3 bo = new COMNative.BIND_OPTS3();
                // cbStruct must hold the structure's size so the bind call reads it as BIND_OPTS3.
                // hwnd gives the elevation prompt its owner window.
                bo.cbStruct = Marshal.SizeOf(bo);
                bo.hwnd = hwnd;
                bo.dwClassContext = (int)cls;

                object retInterface;
                int result = COMNative.CoGetObject(moniker, ref bo, IID_Icf, out retInterface);

                if (result == S_OK)
                {
                    if (!createNew)
                    {
                        IClassFactory icf = (IClassFactory)retInterface;
                        result = icf.CreateInstance(null, interfaceID, out retInterface);
                    }
                    if (result == S_OK)
                    {
                        return retInterface;
                    }
                }
                // Reached when either the bind or CreateInstance failed. A cancelled elevation
                // yields null, and any other HRESULT is thrown.
                if (result != ERROR_CANCELLED)
                {
                    throw Marshal.GetExceptionForHR(result);
                }
                return null;
            }
            /// <summary>
            /// Initializes client security. Do not call this method if the application doesn't explicitly
            /// set the security. Calling a second time catch an exception.
            /// </summary>
            /// <returns></returns>
            public static int InitializeClientSecurity()
            {
                // Process-wide CoInitializeSecurity with -1 auth services so COM picks them, RPC
                // authentication None and Impersonate level. It must run before interfaces are
                // marshaled, and it returns the HRESULT rather than throwing.
                return COMNative.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero,
                    RpcAuthnLevel.None, RpcImpLevel.Impersonate, IntPtr.Zero, EOAC.None, IntPtr.Zero);
            }

            public static int InitializeServerSecurity(bool allowCallsFromMedium)
            {
                return COMNative.CoInitializeSecurity(IntPtr.Zero, -1, IntPtr.Zero, IntPtr.Zero,
                    RpcAuthnLevel.None, RpcImpLevel.Impersonate, IntPtr.Zero, EOAC.None, IntPtr.Zero);
            }

            #endregion
        }
    }
}
