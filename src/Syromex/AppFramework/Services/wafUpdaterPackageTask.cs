/*
 * Keeps the updater program itself current. It looks up the installed updater package and drops a
 * record whose executable or config file is gone. It downloads the supplied package when the
 * updater is absent or older. Then, if the production reports a ready update, it registers the
 * updater under the current user's RunOnce key. Downloading is delegated to a PackagesDownloadTask
 * run through ExecuteTask. Two public helpers open the current user's registry hive through a
 * native handle and wrap such a handle in a RegistryKey by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using Syromex.AppFramework.Common;
using System.Diagnostics;

namespace Syromex.AppFramework.Services
{
    class wafUpdaterPackageTask : AsyncTask
    {
        /// <summary>
        /// Opens HKEY_CURRENT_USER for the user the calling thread is running as, including an
        /// impersonated user. The handle comes back in phkResult, and the return value is a Win32
        /// status code.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        public static extern int RegOpenCurrentUser(int samDesired, out IntPtr phkResult);//regedit.exe

        /// <summary>
        /// 注册表安全级别
        /// </summary>
        public enum RegistrySecurity
        {
            /// <summary>
            /// KEY_ALL_ACCESS
            /// </summary>
            KEY_ALL_ACCESS = 0xf003f,
            /// <summary>
            /// KEY_CREATE_LINK
            /// </summary>
            KEY_CREATE_LINK = 0x20,
            /// <summary>
            /// KEY_CREATE_SUB_KEY
            /// </summary>
            KEY_CREATE_SUB_KEY = 4,
            /// <summary>
            /// KEY_ENUMERATE_SUB_KEYS
            /// </summary>
            KEY_ENUMERATE_SUB_KEYS = 8,
            /// <summary>
            /// KEY_EXECUTE
            /// </summary>
            KEY_EXECUTE = 0x20019,
            /// <summary>
            /// KEY_NOTIFY
            /// </summary>
            KEY_NOTIFY = 0x10,
            /// <summary>
            /// KEY_QUERY_VALUE
            /// </summary>
            KEY_QUERY_VALUE = 1,
            /// <summary>
            /// KEY_READ
            /// </summary>
            KEY_READ = 0x20019,
            /// <summary>
            /// KEY_SET_VALUE
            /// </summary>
            KEY_SET_VALUE = 2,
            /// <summary>
            /// KEY_WOW64_32KEY
            /// </summary>
            KEY_WOW64_32KEY = 0x200,
            /// <summary>
            /// KEY_WOW64_64KEY
            /// </summary>
            KEY_WOW64_64KEY = 0x100,
            /// <summary>
            /// KEY_WRITE
            /// </summary>
            KEY_WRITE = 0x20006
        }

        /// <summary>
        /// Windows runs RunOnce entries at the user's next logon and then deletes them.
        /// </summary>
        private const string StartUpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
        private UpdateResponse response;
        private UpdatePackage package;

        public wafUpdaterPackageTask(UpdateResponse response, UpdatePackage package, Object userState)
        {
            this.response = response;
            this.package = package;
            // Stored in the inherited userState field, since the base constructor is not given it
            // here.
            this.userState = userState;
        }

        protected override bool OnWork(object workUserState)
        {
            bool succes = true;
            string updateExeFile = Path.Combine(Config.WafupdaterPath, "PelneLin.exe");
            string updateExeConfigFile = Path.Combine(Config.WafupdaterPath, "PelneLin.exe.config");
            IProduction production = ProductionManager.Instance.GetWAFProduction();
            IProductionPackage wafupdaterPackage = production.Packages.Get("com.syromex.waf.updater", updateExeFile);
            // If the record says the updater is installed but either file is missing, the record
            // is deleted. The package is then looked up again with an empty path before the
            // install check below.
            if (wafupdaterPackage.IsInstalled)
            {
                if (!File.Exists(updateExeFile) || !File.Exists(updateExeConfigFile))
                {
                    ProductionPackageCollection collection = production.Packages as ProductionPackageCollection;
                    collection.RequestDelete((InstallableInfo)wafupdaterPackage);
                    wafupdaterPackage = production.Packages.Get("com.syromex.waf.updater", string.Empty);
                }
            }
            if (wafupdaterPackage.IsInstalled)
            {
                // Downloads only when CompareVersion reports the offered package as greater than
                // the installed updater.
                if (this.package.CompareVersion(wafupdaterPackage.VersionName, wafupdaterPackage.VersionCode)>0)
                {
                    succes = this.Download(production);
                }
            }
            else
            {
                succes = this.Download(production);
            }
            if (succes)
            {
                WriteWafUpdateAuto(production);
            }
            // Returns true whatever the download outcome; a failed download only skips the RunOnce
            // registration.
            return true;
        }

        private bool Download(IProduction wafProduction)
        {
            List<UpdatePackage> list = new List<UpdatePackage>();
            list.Add(this.package);
            list.Reverse();
            PackagesDownloadTask task = new PackagesDownloadTask(wafProduction, response, list, true, true);
            bool succes = this.ExecuteTask(task);
            if (succes)
            {
                // Takes the downloaded package out of the response, so SaveReadyUpdate stores only
                // the remaining packages, and only when any remain.
                response.RemoveUpdatePackage(this.package);
                if (response.HasNew)
                {
                    wafProduction.SaveReadyUpdate(response);
                }
            }
            return succes;
        }

        private void WriteWafUpdateAuto(IProduction wafProduction)
        {
            if (wafProduction != null && wafProduction.HasUpdateReady)
            {
                RecordStartUpHKCU();
            }
        }

        private void RecordStartUpHKCU()
        {
            try
            {
                // Any failure here, such as a missing key or denied access, is written to Trace
                // and otherwise ignored.
                using (RegistryKey runckeyHKCU = Registry.CurrentUser.OpenSubKey(StartUpKey, true))
                {
                    string value = Path.Combine(Config.WafupdaterPath, "PelneLin.exe");
                    // The value name is WAFUpdate, so registering again overwrites the earlier
                    // entry.
                    runckeyHKCU.SetValue("WAFUpdate", value);
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.Write(exception, "wafUpdaterPackageTask.RecordStartUpHKCU");
            }
        }

        /// <summary>
        /// Returns the handle that RegOpenCurrentUser writes, without checking its status code. The
        /// caller must close that handle, for example by passing it to _pointerToRegistryKey with
        /// ownsHandle true.
        /// </summary>
        public IntPtr GetImpersonateUserRegistryHandle(RegistrySecurity _access)
        {
            RegistrySecurity security = _access;
            IntPtr result;
            RegOpenCurrentUser((int)security, out result);
            return result;
        }

        /// <summary>
        /// Builds a RegistryKey around a raw key handle by invoking non-public framework
        /// constructors. It first creates a SafeRegistryHandle over hKey, which closes the handle
        /// on release when ownsHandle is true, and then creates the RegistryKey from it.
        /// </summary>
        public RegistryKey _pointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle)
        {
            //Acquire the specific type
            BindingFlags privateConstructors = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type safeRegistryHandleType = typeof(Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid)
                .Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            Type[] safeRegistryHandleConstructorTypes = new Type[] { typeof(IntPtr), typeof(bool) };
            ConstructorInfo safeRegistryHandleConstructor = safeRegistryHandleType
                .GetConstructor(privateConstructors, null, safeRegistryHandleConstructorTypes, null);


            //Invoke the constructor
            object safeHandle = safeRegistryHandleConstructor.Invoke(new object[] { hKey, ownsHandle });


            //prepare to open a registry from this handle
            Type[] registryOpenMethodTypes;
            // On a runtime whose major version is 2, the constructor takes (handle, writable).
            // Otherwise the constructor also takes a RegistryView, passed as 0, which is
            // RegistryView.Default.
            if (Environment.Version.Major == 2)
                registryOpenMethodTypes = new Type[] { safeRegistryHandleType, typeof(bool) };
            else
                registryOpenMethodTypes = new Type[] { safeRegistryHandleType, typeof(bool), safeRegistryHandleType.Assembly.GetType("Microsoft.Win32.RegistryView") };


            //Get the constructor
            ConstructorInfo registryOpenConstructor = typeof(RegistryKey).GetConstructor(privateConstructors, null, registryOpenMethodTypes, null);
            RegistryKey result = (RegistryKey)registryOpenConstructor.Invoke(Environment.Version.Major == 2 ?
                new object[] { safeHandle, writable } : new object[] { safeHandle, writable, 0 });


            //Return the object
            return result;
        }
    }


}
