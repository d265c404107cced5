/*
 * Models one product on top of ExecutableInfo: it fills its fields from a store node, an uninstall
 * entry or a JSON object, and owns the product's purchases, licenses, component packages,
 * advertisings and recommendations. Lifecycle overrides for install, remove, start, first and last
 * process and execute reset or reload those collections and then raise the matching public events.
 * A downloaded "ready update" is kept as a file through UpdateResponse, always read and written
 * under syncReadyUpdate, and cached in the hasUpdateReady and noUpdateReady flags. syncVersion
 * goes up on install, remove and each installed update. The remaining methods create async tasks
 * for update checks, downloads, purchases and orders, and build service links.
 */
namespace Syromex.AppFramework.Services
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    using Newtonsoft.Json.Linq;

    using Syromex.AppFramework.Common;
    using Syromex.AppFramework.Configuration;
    using Syromex.AppFramework.Tasks;

    #endregion

    /// <summary>
    /// 产品信息
    /// </summary>
    [ComSourceInterfaces(typeof(IProductionEventsHandler))]
    internal class Production : ExecutableInfo, IProduction, IProductionEvents, IProductionReadyUpdate, IProductionReadyUpdate2, IPackagesDownloadable
    {
        #region Fields

        /// <summary>
        /// Lock object held around every UpdateResponse file read or write in this class, so a load
        /// never overlaps a save or a delete.
        /// </summary>
        private object syncReadyUpdate = new object();
        private ProductionManagerImp manager;
        private int pid;
        private string logoUrl;
        private IntIdInfo categoryInfo;
        private string logPath;
        private string[] autoLaunches;
        /// <summary>
        /// Cached results of the last LoadReadyUpdate. They are only set when the stored response
        /// was recorded for the currently installed VersionCode.
        /// </summary>
        private bool hasUpdateReady;
        private bool noUpdateReady;
        /// <summary>
        /// Counter raised by OnInstall, OnRemove, OnUpdateInstalled and UpdateInstallVersion.
        /// Callers can compare two readings to see whether any of these changes happened in
        /// between.
        /// </summary>
        private int syncVersion;
        private InAppPurchaseCollection purchases;
        private InAppPurchaseLicenseCollection licenses;
        private ProductionPackageCollection packages;
        private ProductionAdvertisingCollection advertisings;
        private ProductRecommendCollection recommends;
        private string[] mutexProductions;
        private string logonMemberId;
        /// <summary>
        /// One scheduler per product, shared by every CheckUpdate call on it; tasks are added to it
        /// rather than started directly.
        /// </summary>
        private AsyncTaskParallelScheduler checkUpdateScheduler = new AsyncTaskParallelScheduler(1);
        /// <summary>
        /// Files queued by AddCleanupLocalPackage and deleted by DoCleanupLocalPackages when the
        /// last process exits.
        /// </summary>
        private List<string> exitCleaupPackages = new List<string>();

        #endregion

        #region Constructors and Destructors

        public Production(ProductionManagerImp manager,
            IProductionStoreable storeable,
            int pid,
            string packageName,
            string name)
            : base(storeable, packageName, name)
        {
            // Each collection gets this product as its owner. mutexProductions starts as an empty
            // array and is only ever replaced by a filled array, so MutexProductions is never
            // null.
            this.manager = manager;
            moduleType = ModuleType.Production;
            this.pid = pid;
            this.categoryInfo = new IntIdInfo();
            this.purchases = new InAppPurchaseCollection(this);
            this.licenses = new InAppPurchaseLicenseCollection(this);
            this.packages = new ProductionPackageCollection(this);
            this.advertisings = new ProductionAdvertisingCollection(this);
            this.recommends = new ProductRecommendCollection(this);
            this.mutexProductions = new string[0];
        }

        #endregion

        #region Public Events

        public event ICancelEventHandler Updating;

        public event EventHandler CheckUpdated;

        public event EventHandler Install;

        public event EventHandler Remove;

        public event EventHandler Execution;

        public event IWsCancelEventHandler FeatureShowing;

        /// <summary>
        /// 进程退出
        /// </summary>
        public event EventHandler Exit;

        /// <summary>
        /// 最后一个产品进程退出
        /// </summary>
        public event EventHandler LastExit;

        #endregion

        #region Properties

        public string LogonMemberId
        {
            get
            {
                // Unless one was set, the member who is logged on at the time of the read (empty
                // when nobody is).
                if (string.IsNullOrEmpty(logonMemberId))
                {
                    return MemberServices.LogonMemberId;
                }

                return logonMemberId;
            }
            // Assigning null or an empty string makes the getter fall back to the logged-on member
            // again.
            set { this.logonMemberId = value; }
        }

        public ProductionManagerImp Manager
        {
            get { return manager; }
        }

        public IIntIdInfo CategoryInfo
        {
            get { return categoryInfo; }
        }

        public InAppPurchaseCollection InAppPurchases
        {
            get { return purchases; }
        }

        IInAppPurchaseCollection IProduction.InAppPurchases
        {
            get { return purchases; }
        }

        public InAppPurchaseLicenseCollection Licenses
        {
            get { return this.licenses; }
        }

        IInAppPurchaseLicenseCollection IProduction.Licenses
        {
            get { return this.licenses; }
        }

        IProductionPackageCollection IProduction.Packages
        {
            get { return packages; }
        }

        public ProductionPackageCollection Packages
        {
            get { return packages; }
        }

        public IProductionAdvertisingCollection Advertisings
        {
            get { return this.advertisings; }
        }

        public IProductRecommendCollection Recommends
        {
            get { return this.recommends; }
        }

        public int PID
        {
            get { return pid; }
            internal set { pid = value; }
        }

        public string LogoUrl
        {
            get { return logoUrl; }
            set { }
        }

        public string LogPaths
        {
            get { return logPath; }
            set { logPath = value; }
        }

        public string[] MutexProductions
        {
            get { return mutexProductions; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public string[] AutoLaunches
        {
            get { return autoLaunches; }
            set { this.autoLaunches = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills only the fields that are still blank (publisher, name, version name, install path,
        /// install date, executable path) from the uninstall entry, so values already loaded from
        /// the product store win. A non-empty value is never overwritten here.
        /// </summary>
        public virtual void LoadFromUninstall(IProductionStoreNode node)
        {
            string value;

            if (string.IsNullOrEmpty(publisher))
            {
                value = node.GetValue("Publisher", string.Empty);
                if (!string.IsNullOrEmpty(value))
                {
                    this.publisher = value;
                }
            }

            if (string.IsNullOrEmpty(name))
            {
                value = node.GetValue("DisplayName", string.Empty);
                if (!string.IsNullOrEmpty(value))
                {
                    this.name = value;
                }
            }

            if (string.IsNullOrEmpty(version.Name))
            {
                value = node.GetValue("DisplayVersion", string.Empty);
                if (!string.IsNullOrEmpty(value))
                {
                    version.Name = value;
                }
            }

            if (string.IsNullOrEmpty(installPath))
            {
                // Taken as read even when empty, since the field was blank anyway.
                installPath = node.GetValue("InstallLocation", string.Empty);
            }

            if (installDate == DateTime.MinValue)
            {
                var str = node.GetValue("InstallDate", string.Empty);
                if (!string.IsNullOrEmpty(str))
                {
                    // First tries a culture-dependent general parse, then the compact eight-digit
                    // year-month-day form with the invariant culture. If both fail, the failed
                    // TryParseExact leaves installDate at DateTime.MinValue, so a later call will
                    // try again.
                    if (!DateTime.TryParse(str, out installDate))
                    {
                        DateTime.TryParseExact(str,
                            "yyyyMMdd",
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out installDate);
                    }
                }
            }

            if (string.IsNullOrEmpty(executablePath))
            {
                // The icon entry of the uninstall record is used directly as the executable path.
                executablePath = node.GetValue("DisplayIcon", string.Empty);
            }
        }

        /// <summary>
        /// Loads the base fields, then the stored PID. The current pid is the default value, and a
        /// stored zero is ignored, so a PID known from the constructor is not wiped by a blank
        /// entry.
        /// </summary>
        public override void Load(IProductionStoreNode node)
        {
            base.Load(node);
            int value = Convert.ToInt32(node.GetValue("PID", pid));
            if (value != 0)
            {
                pid = value;
            }

            // A product that has no id after loading and has this one PID gets a fixed id
            // assigned.
            if (string.IsNullOrEmpty(id))
            {
                switch (pid)
                {
                    case 818:
                        id = "com.syromex.mobilego";
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a service JSON object onto the product: app_name, description, brand_name, icon and
        /// logo become the display fields, and the category_* keys fill categoryInfo. The
        /// "function" token, when present, is passed on to the in-app purchase collection.
        /// </summary>
        public void Load(JObject node)
        {
            name = node.Value<string>("app_name");
            description = node.Value<string>("description");
            publisher = node.Value<string>("brand_name");
            pictureUrl = node.Value<string>("icon");
            logoUrl = node.Value<string>("logo");

            categoryInfo.Id = node.Value<int>("category_id");
            categoryInfo.Name = node.Value<string>("category_name");
            categoryInfo.PictureUrl = node.Value<string>("category_icon");

            JToken token = node["function"];
            if (token != null)
            {
                purchases.Load(token);
            }

            // mutex_trial_app is copied entry by entry into a new array. When the key is absent
            // the previous list (initially empty) is kept.
            var mutexProds = node.Value<JArray>("mutex_trial_app");
            if (mutexProds != null)
            {
                mutexProductions = new string[mutexProds.Count];
                for (var i = 0; i < mutexProds.Count; i++)
                {
                    mutexProductions[i] = mutexProds[i].Value<string>();
                }
            }
        }

        public override void Save(IProductionStoreNode node)
        {
            base.Save(node);
            // Only the PID is added on top of what the base class writes, which matches what Load
            // reads back.
            node.SetValue("PID", pid);
        }

        /// <summary>
        /// Bumps syncVersion and has the manager load the downloader SKU for this id before the
        /// base install runs. Afterwards the packages and purchases collections are reset so they
        /// load again for the new install, and the Install event is raised last with the base
        /// result returned.
        /// </summary>
        public override bool OnInstall(string publisher,
            string name,
            string versionName,
            int versionCode,
            string installPath,
            string executablePath)
        {
            syncVersion++;
            manager.Productions.LoadDownloaderSku(id);
            bool result = base.OnInstall(publisher, name, versionName, versionCode, installPath, executablePath);
            packages.ResetLoad();
            purchases.ResetLoad();
            this.OnInstall(EventArgs.Empty);
            return result;
        }

        protected override void OnVersionChanged(EventArgs e)
        {
            base.OnVersionChanged(e);
            // Packages are refreshed only when a real version is present and the collection has
            // already been loaded. A collection that was never loaded is not loaded here.
            if (VersionCode > 0)
            {
                if (packages.SyncState == SyncLoadState.Loaded)
                {
                    packages.Load(SyncLoadKind.Refresh, null);
                }
            }
        }

        protected virtual void OnInstall(EventArgs e)
        {
            // The value returned by DelegateHelper.Call replaces the handler list of the event.
            Install = DelegateHelper.Call(Install, this, e);
        }

        protected virtual void OnRemove(EventArgs e)
        {
            Remove = DelegateHelper.Call(Remove, this, e);
        }

        protected virtual void OnExecute(EventArgs e)
        {
            Execution = DelegateHelper.Call(Execution, this, e);
        }

        protected override void OnExit(EventArgs e)
        {
            base.OnExit(e);
            Exit = DelegateHelper.Call(Exit, this, e);
        }

        protected override void OnLastExit(EventArgs e)
        {
            base.OnLastExit(e);
            LastExit = DelegateHelper.Call(LastExit, this, e);
        }

        /// <summary>
        /// Bumps syncVersion and then removes every trace of the component packages: install log
        /// entries for this id, the in-memory list, the package file and the registry data. Their
        /// load state is reset before the base removal runs, and the Remove event is raised after
        /// it.
        /// </summary>
        public override bool OnRemove(string reason)
        {
            syncVersion++;
            manager.UpdateInstallLogs.RemoveProductionPackage(id);
            packages.Clear();
            packages.DeleteFile();
            packages.RemoveRegistry();
            packages.ResetLoad();

            bool result = base.OnRemove(reason);
            OnRemove(EventArgs.Empty);

            return result;
        }

        public override bool OnStart(int processId, string language)
        {
            // The product SKU becomes the global current SKU before the base start runs. An empty
            // SKU leaves the global value as it was.
            if (!string.IsNullOrEmpty(sku))
            {
                ProductionManager.CurrentSku = sku;
            }

            bool result = base.OnStart(processId, language);
            // After the base start, each package marked IsNewComponentPackage gets the product's
            // realRunningPath as it stands at that point; other packages keep their own value.
            foreach (ProductionPackage package in this.packages)
            {
                if (package.IsNewComponentPackage)
                {
                    package.RealRunningPath = realRunningPath;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs after the base first-start handling: purchases and packages are loaded, licenses
        /// are refreshed for the current member, and when a member is logged on that member's
        /// licenses are refreshed as well.
        /// </summary>
        protected override void OnFirstProcessStart()
        {
            base.OnFirstProcessStart();
            this.purchases.Load(SyncLoadKind.Load, null);
            this.licenses.Load(SyncLoadKind.Refresh, MemberServices.CurrentMember);
            this.packages.Load(SyncLoadKind.Load, null);
            if (MemberServices.HasLogon)
            {
                MemberServices.CurrentMember.RefreshLicenses();
            }
        }

        protected override void OnLastProcessExit(bool normalExit)
        {
            base.OnLastProcessExit(normalExit);
            // Deletes the queued local package files once no process of the product is left.
            this.DoCleanupLocalPackages();
        }

        public override IAsyncTask Execute(IntPtr ownerWindow, ExecuteWait wait)
        {
            // The Execution event is raised right after the base method returns its task, so it
            // does not wait for that task to finish.
            IAsyncTask task = base.Execute(ownerWindow, wait);
            OnExecute(EventArgs.Empty);
            return task;
        }

        /// <summary>
        /// An update check is only queued for a WAF product or an installed one. Otherwise a
        /// DummyAsyncTask created with false and null is returned, so the caller still gets a task
        /// instead of null.
        /// </summary>
        public IAsyncTask CheckUpdate(CheckUpdateRange range, object userState)
        {
            if (IsWAF || IsInstalled)
            {
                var task = new ProductionCheckUpdateTask(this, range, userState);
                this.checkUpdateScheduler.Add(task);
                return task;
            }
            return new DummyAsyncTask(false, null);
        }

        /// <summary>
        /// Starts a download (optionally followed by install) only when the product is not
        /// installed; for an installed product it returns null.
        /// </summary>
        public IDownloadAsyncTask Download(bool install, object userState)
        {
            if (!IsInstalled)
            {
                var task = new DownloadProductionTask(this, install, userState);
                task.Start();
                return task;
            }
            return null;
        }

        /// <summary>
        /// Reads the stored ready update under the lock and refreshes the cached flags.
        /// noUpdateReady is cleared first, while hasUpdateReady is only overwritten when a response
        /// exists. A response recorded for another VersionCode makes both flags false, and a
        /// missing response keeps hasUpdateReady at its earlier value.
        /// </summary>
        internal UpdateResponse LoadReadyUpdate()
        {
            this.noUpdateReady = false;
            UpdateResponse updateResponse;
            lock (syncReadyUpdate)
            {
                updateResponse = UpdateResponse.FromFile(this);
            }

            if (updateResponse != null)
            {
                var hasReadyPackage = updateResponse.HasReadyPackage;
                // For example, with installed VersionCode 5, a stored response with UseVersionCode
                // 5 and a ready package gives hasUpdateReady true; with UseVersionCode 4 it gives
                // false.
                hasUpdateReady = updateResponse.UseVersionCode == VersionCode && hasReadyPackage;
                noUpdateReady = updateResponse.UseVersionCode == VersionCode && !hasReadyPackage;
            }
            return updateResponse;
        }

        public void SaveReadyUpdate(IUpdateResponse updateResponse)
        {
            lock (syncReadyUpdate)
            {
                updateResponse.SaveToFile();
            }
        }

        /// <summary>
        /// Clears the ready update by saving a response built with null for this product over the
        /// stored one.
        /// </summary>
        internal void DeleteReadyUpdate()
        {
            var updateResponse = new UpdateResponse(this, null);
            lock (syncReadyUpdate)
            {
                updateResponse.SaveToFile();
            }
        }

        public bool HasUpdateReady
        {
            get
            {
                // The file is read again only while the flag is false, so once a ready update has
                // been seen this getter stops reading the file.
                if (!hasUpdateReady) LoadReadyUpdate();
                return hasUpdateReady;
            }
        }

        public bool NoUpdateReady
        {
            // Same lazy pattern as HasUpdateReady: the file is read again only while noUpdateReady
            // is false.
            get { if (!noUpdateReady) LoadReadyUpdate(); return noUpdateReady; }
        }

        public void AddCleanupLocalPackage(string fileName)
        {
            this.exitCleaupPackages.Add(fileName);
        }

        public void DoCleanupLocalPackages()
        {
            // Iterates over a copy of the list, so the list itself is not being enumerated while
            // files are deleted.
            var array = this.exitCleaupPackages.ToArray();
            foreach (var file in array)
            {
                FileUtils.SafeDeleteFile(file);
            }
        }

        public void AddReadyUpdate(string setupFilePath, string versionName, int versionCode)
        {
            // Registers an external setup file as the ready update only when the path is
            // non-empty, the file exists and the given version is newer than the installed one;
            // otherwise nothing happens.
            if (!string.IsNullOrEmpty(setupFilePath) && File.Exists(setupFilePath) && version.CompareTo(versionName, versionCode) < 0)
            {
                Loger.WriteLine(string.Format("AddReadyUpdate{0}", versionCode), LogLevel.Debug);
                try
                {
                    // The copy is named from product id, SKU and version code; for example, id
                    // "a", SKU "b" and version code 12 give "a_b_12.exe" in the download folder.
                    // An existing file with that name is overwritten.
                    var newSetupFilePath = Path.Combine(Config.DownloadFolder, string.Format("{0}_{1}_{2}.exe", Id, Sku, versionCode));
                    if (!Directory.Exists(Config.DownloadFolder))
                    {
                        Directory.CreateDirectory(Config.DownloadFolder);
                    }

                    File.Copy(setupFilePath, newSetupFilePath, true);
                    var updateResponse = UpdateResponse.FromFile(this, newSetupFilePath, versionName, versionCode);
                    lock (syncReadyUpdate)
                    {
                        updateResponse.SaveToFile();
                    }
                }
                catch (Exception e)
                {
                    // Any failure of folder creation, copy or save is logged and swallowed, so the
                    // caller gets no error.
                    Loger.Write("Add Ready update Error: ", e);
                }
            }
        }

        /// <summary>
        /// Installs the stored ready update only when it was recorded for the current VersionCode;
        /// otherwise null is returned. The wrapping UpdateDownloadTask has FireCompleted(true)
        /// called on it before Install is requested, and this method starts no download itself.
        /// </summary>
        public IAsyncTask InstallReadyUpdate(bool autolaunch, object userState)
        {
            var updateResponse = LoadReadyUpdate();
            if (updateResponse != null && updateResponse.UseVersionCode == VersionCode)
            {
                var updateTask = new UpdateDownloadTask(updateResponse, false, false, null);
                updateTask.FireCompleted(true);

                AsyncTaskCompletedEventHandler completeHandler = null;
                if (autolaunch)
                {
                    // Launch after install: when autoLaunches is set, every non-empty entry in it
                    // is started; otherwise the product executable is started if its path is
                    // non-empty.
                    completeHandler = (sender, e) =>
                    {
                        if (autoLaunches != null)
                        {
                            AutoLaunch();
                        }
                        else
                        {
                            var executablePath = ExecutablePath;
                            if (!string.IsNullOrEmpty(executablePath))
                            {
                                System.Diagnostics.Process.Start(executablePath);
                            }
                        }
                    };
                }

                var installTask = updateTask.Install(userState);
                if (autolaunch)
                {
                    // The handler is attached to the task that Install returned, not to the
                    // download task.
                    installTask.Completed += completeHandler;
                }
                return installTask;
            }
            return null;
        }

        /// <summary>
        /// Same as InstallReadyUpdate, except that the install task is obtained through
        /// GetInstallTask instead of Install.
        /// </summary>
        public IAsyncTask GetReadyUpdateTask(bool autolaunch, object userState)
        {
            var updateResponse = LoadReadyUpdate();
            if (updateResponse != null && updateResponse.UseVersionCode == VersionCode)
            {
                var updateTask = new UpdateDownloadTask(updateResponse, false, false, null);
                updateTask.FireCompleted(true);

                AsyncTaskCompletedEventHandler completeHandler = null;
                if (autolaunch)
                {
                    completeHandler = (sender, e) =>
                    {
                        if (autoLaunches != null)
                        {
                            AutoLaunch();
                        }
                        else
                        {
                            var executablePath = ExecutablePath;
                            if (!string.IsNullOrEmpty(executablePath))
                            {
                                System.Diagnostics.Process.Start(executablePath);
                            }
                        }
                    };
                }

                var installTask = updateTask.GetInstallTask(userState);
                if (autolaunch)
                {
                    installTask.Completed += completeHandler;
                }
                return installTask;
            }
            return null;
        }

        /// <summary>
        /// Starts each non-empty path in autoLaunches; a null array does nothing.
        /// </summary>
        public void AutoLaunch()
        {
            if (autoLaunches != null)
            {
                foreach (string autoLaunch in autoLaunches)
                {
                    if (!string.IsNullOrEmpty(autoLaunch))
                    {
                        System.Diagnostics.Process.Start(autoLaunch);
                    }
                }
            }
        }

        /// <summary>
        /// Raises Updating first, and the base Kill runs only when no handler set Cancel; a
        /// cancelled kill returns false.
        /// </summary>
        public bool Kill(CancelableEventArgs e)
        {
            var result = false;
            this.OnUpdating(e);
            if (!e.Cancel) result = base.Kill();
            return result;
        }

        /// <summary>
        /// Builds fresh arguments for the cancelable overload, so a plain Kill also goes through
        /// the Updating event.
        /// </summary>
        public override bool Kill()
        {
            var e = new CancelableEventArgs();
            return this.Kill(e);
        }

        /// <summary>
        /// 是否具有更新功能
        /// </summary>
        internal bool OnUpdating()
        {
            // Returns true when no Updating handler cancelled; with no subscribers it also returns
            // true.
            var e = new CancelableEventArgs();
            this.OnUpdating(e);
            return !e.Cancel;
        }

        private void OnUpdating(CancelableEventArgs e)
        {
            var handler = Updating;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //响应需要会员权限的情况，点击子功能的时机
        public bool OnFeatureShowing(IntPtr hwnd, string functionId)
        {
            // Unlike OnUpdating, this returns e.Cancel itself, so true means a handler blocked the
            // feature. With no subscribers the result is false.
            var e = new CancelableEventArgs();
            this.OnFeatureShowing(hwnd, functionId, e);
            return e.Cancel;
        }

        private void OnFeatureShowing(IntPtr hwnd, string functionId, CancelableEventArgs e)
        {
            var handler = FeatureShowing;
            if (handler != null)
            {
                // Handlers receive the window handle and the function id, not this product, as
                // their first arguments.
                handler(hwnd, functionId, e);
            }
        }

        /// <summary>
        /// 检查更新信息（如果主体程序版本已经更新，或者子组件的版本已经更新，则触发该事件）
        /// </summary>
        internal void OnCheckUpdated(EventArgs e)
        {
            // Raises CheckUpdated with this product as sender; without subscribers it does
            // nothing.
            var handler = CheckUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Returns true unless the update is already installed. For a component, the install log
        /// alone is not enough: the package must also be found and report IsInstalled. For example,
        /// a logged component whose package record is missing gives false for installed, so the
        /// result is true.
        /// </summary>
        public bool CanInstallUpdatePackage(IUpdatePackage package, string installPath)
        {
            var bInstalled = manager.UpdateInstallLogs.IsUpdateInstalled(package.Id, package.PackageType, package.VersionName, package.VersionCode, installPath);
            if (package.PackageType == UpdatePackageType.Component)
            {
                //子组件还可以检查该下载包是否已经安装
                var bPackageInstalled = false;
                var productionPackage = packages.Find(package.Id);
                if (productionPackage != null)
                {
                    bPackageInstalled = productionPackage.IsInstalled;
                }
                bInstalled = bInstalled && bPackageInstalled;
            }
            return !bInstalled;
        }

        /// <summary>
        /// 更新包安装成功后的产品推移
        /// </summary>
        public void OnUpdateInstalled(IUpdatePackage package, string installPath)
        {
            // Bumps syncVersion and builds the log entry before the package type is examined.
            syncVersion++;
            var updateInstallLog = new UpdateInstallLog(this, package, installPath);

            switch (package.PackageType)
            {
                case UpdatePackageType.Full:
                case UpdatePackageType.Increment:
                    // Full and incremental updates move the product version forward only when the
                    // package version is newer, and only then ask the store to save. An older or
                    // equal package leaves the version alone.
                    if (CompareVersion(package.VersionName, package.VersionCode) < 0)
                    {
                        version.Assign(package.VersionName, package.VersionCode);
                        storable.RequestSave(this);
                    }
                    break;
            }
            // Each installed update is logged and the logs are saved, whatever the package type.
            this.manager.UpdateInstallLogs.Add(updateInstallLog);
            this.manager.UpdateInstallLogs.Save();
            // Components additionally update or create their package record through
            // OnPackageInstalled.
            if (package.PackageType == UpdatePackageType.Component)
            {
                this.OnPackageInstalled(package, installPath);
            }
        }

        /// <summary>
        /// 组件安装成功后处理
        /// </summary>
        public void OnPackageInstalled(IUpdatePackage package, string installPath)
        {
            //Update成功后，自动清除可能有的ReadyUpdate信息
            DeleteReadyUpdate();

            //该信息要保存到注册表，万一客户手动删除安装目录，该信息不会丢失
            var productPackage = packages.Find(package.Id);
            // An unknown component id gets a new package record, added to the collection before it
            // is installed.
            if (productPackage == null)
            {
                productPackage = new ProductionPackage(this, packages, package, installPath);
                packages.Add(productPackage);
            }
            // The package is stamped with the product's publisher and keeps its own current
            // executable path. It is then written to the registry, which holds the record even
            // when the install folder is deleted.
            productPackage.OnInstall(publisher, package.Name, package.VersionName, package.VersionCode,
                installPath, productPackage.ExecutablePath);
            productPackage.SaveToRegistry();
        }

        /// <summary>
        /// 是否已经安装更新
        /// </summary>
        public bool IsUpdateInstalled(IUpdatePackage package)
        {
            // Uses the log check without an install path, unlike CanInstallUpdatePackage.
            return this.manager.UpdateInstallLogs.IsUpdateInstalled(package.Id, package.PackageType, package.VersionName, package.VersionCode);
        }

        /// <summary>
        /// 是否已经安装子组件
        /// </summary>
        public bool IsPackageInstalled(IUpdatePackage package)
        {
            // Only component packages with a known id can be reported as installed; every other
            // case returns false.
            if (package.PackageType == UpdatePackageType.Component)
            {
                var productionPackage = packages.Find(package.Id);
                if (productionPackage != null)
                {
                    return productionPackage.IsInstalledVersion(package.VersionName, package.VersionCode);
                }
            }
            return false;
        }

        /// <summary>
        /// 旧安装器Update后的通知事件
        /// </summary>
        public override bool UpdateInstallVersion(string versionName, int versionCode)
        {
            // Bumps syncVersion and drops any stored ready update before the base method records
            // the new version.
            syncVersion++;
            DeleteReadyUpdate();
            return base.UpdateInstallVersion(versionName, versionCode);
        }
        #endregion

        public IAsyncTask Buy(IInAppPurchase[] purchaseItems, string currencyUnit, PayWay way, int[] numbers, object userState)
        {
            // The purchase is made for the member who is current at call time, and the task is
            // started right away.
            var task = new BuyLicensesTask(MemberServices.CurrentMember, purchaseItems, currencyUnit, way, numbers, userState);
            task.Start();
            return task;
        }

        public string GetLink(ProductionLinkType linkType)
        {
            string methodId = string.Empty;
            switch (linkType)
            {
                case ProductionLinkType.HomePage:
                    methodId = "dh";
                    break;
                case ProductionLinkType.ProductionPage:
                    methodId = "dp";
                    break;
                case ProductionLinkType.SupportPage:
                    methodId = "dc";
                    break;
                case ProductionLinkType.HelpPage:
                    methodId = "do";
                    break;
                case ProductionLinkType.GuidePage:
                    methodId = "gd";
                    break;
                case ProductionLinkType.FaqPage:
                    methodId = "do";
                    break;
                case ProductionLinkType.ReviewPage:
                    methodId = "wr";
                    break;
                case ProductionLinkType.DemandPage:
                    methodId = "sg";
                    break;
                case ProductionLinkType.AdPage:
                    methodId = "wafad";
                    break;
                case ProductionLinkType.OrderPage:
                    // The order page comes from dicOrderPage, looked up by the product's language
                    // or else the global current language. When neither gives a match, the first
                    // stored value is used. The stored value is decrypted before it is returned,
                    // and an empty or missing dictionary gives an empty string.
                    if (this.dicOrderPage != null && this.dicOrderPage.Count > 0)
                    {
                        var language = this.Language ?? ProductionManager.CurrentLanguage;
                        var encStr = string.Empty;
                        if (string.IsNullOrEmpty(language) || !this.dicOrderPage.TryGetValue(language, out encStr))
                        {
                            encStr = this.dicOrderPage.Values.ToArray()[0];
                        }

                        return CustomizedFileUtils.DecryptStr(encStr);
                    }

                    return string.Empty;

                case ProductionLinkType.CustomizeHomePage:
                    // The customized home page is read from the customization file in the install
                    // folder, using the product language.
                    string customizeationFile = Path.Combine(installPath, customizationFileName);
                    return CustomizedFileUtils.GetHomePage(customizeationFile, this.Language);
                default:
                    // Any link type without a case here throws instead of returning a link.
                    throw new ArgumentOutOfRangeException();
            }

            // Every other link type only picks a method id and goes through the service link built
            // by GetLink(string).
            return GetLink(methodId);
        }

        public string GetLink(string method)
        {
            // Builds a service request for the method app.link.go, with the product id, the method
            // id, the SKU and the language as query values.
            return string.Format("{0}?method=app.link.go&app_id={1}&m={2}&sku={3}&lang={4}",
                Config.WasServiceUrl, id, method, Sku, Language);
        }

        public IOrderInfoAsyncTask GetOrder(string email, object userState)
        {
            var task = new OrderInfoTask(email, id, userState);
            // The order task is added to the shared WasRequestTask scheduler instead of being
            // started directly.
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        /// <summary>
        /// The package download is started at once, whatever the install state of the product,
        /// unlike Download.
        /// </summary>
        public IDownloadAsyncTask DownloadPackages(string[] packageIds, bool install, object userState)
        {
            var task = new DownloadPackagesTask(this, packageIds, install, userState);
            task.Start();
            return task;
        }

    }
}
