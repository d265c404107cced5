/*
 * Keeps a process-wide list of productions (installed applications) and handles install, remove,
 * package and language calls against it. ProductionManager is a remotable facade: its instance
 * members forward to the single static ProductionManagerImp, which owns a ProductionCollection and
 * an UpdateInstallLogCollection and refreshes both in its constructor. The collection merges
 * entries from the machine registry, an XML store file, the system Uninstall key and a remote app
 * list. It writes entries back to the XML file and the registry. Sku and language selection live
 * in static fields on ProductionManager with fallback chains. DownloadHost and HostInfo cache the
 * resolved addresses of each download host and pick one by use count and measured speed.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Remoting;
using System.Xml;
#pragma warning disable 618
namespace Syromex.AppFramework.Services
{
	public class ProductionManager : MarshalByRefLifetimeObject, IProductionManager, IComObjectAlive, IProductionRunningManager, IProductionPackageManager
	{
		/// <summary>
		/// WAFPID and WAFAppId together identify the built-in entry that Refresh creates first and
		/// GetWAFProduction looks up; XML loading skips this id.
		/// </summary>
		public const int WAFPID = 1833;
		public const string WAFAppId = "com.syromex.waf";
		public const string WAFUpdateId = "com.syromex.waf.updater";
		/// <summary>
		/// These static fields are shared by every ProductionManager instance, so all facades see
		/// the same sku and language state.
		/// </summary>
		internal static string defaultSku = "sku-ween";
		static string currentSku;
		internal static string memberSku;
		/// <summary>
		/// Captured once, when the type initializes, from the culture in effect at that moment.
		/// </summary>
		static string defaultLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
		static string currentLanguage;
		/// <summary>
		/// Holds per-production language overrides keyed by production id; mtasks_Completed applies
		/// them after each asynchronous load.
		/// </summary>
		static Dictionary<string, string> productLanguage = new Dictionary<string, string>();

		#region IProductionManager Members

		/// <summary>
		/// Never yields null: ProductionCollection.GetProduction creates and adds an entry when
		/// nothing matches.
		/// </summary>
		public IProduction GetProduction(int pid, string id)
		{
			return Instance.GetProduction(pid, id);
		}

		public IProduction OnInstall(int pid, string id, string publisher, string name, string version, int versionCode, string path, string executablePath)
		{
			return Instance.Install(pid, id, publisher, name, version, versionCode, path, executablePath);
		}
		
		public void OnRemove(string id, string reason)
		{
			Instance.OnRemove(id, reason);
		}
		#endregion

		/// <summary>
		/// Looking up with pid 0 creates the parent production if it is absent, so the package
		/// always has a parent, and the package inherits that parent's Publisher.
		/// </summary>
		public IProductionPackage OnPackageInstall(string productionId, string packageId, string name, string version, int versionCode, string installPath, string executablePath)
		{
			Production production = (Production)GetProduction(0, productionId);
			IProductionPackage package = production.Packages.Get(packageId, executablePath);
			package.OnInstall(production.Publisher, name, version, versionCode, installPath, executablePath);
			return package;
		}

		/// <summary>
		/// A missing package is silently ignored, but the parent production is still created if it
		/// did not exist.
		/// </summary>
		public void OnPackageRemove(string productionId, string packageId, string reason)
		{
			Production production = (Production)GetProduction(0, productionId);
			ProductionPackage package = production.Packages.Find(packageId);
			if (package != null)
				package.OnRemove(reason);
		}

		public bool Save()
		{
			return Instance.Productions.Save();
		}

		/// <summary>
		/// Gives the string form through the imp's ClientSign; the instance property ClientSign
		/// below gives the Guid form.
		/// </summary>
		public static string ClientSignStr
		{
			get { return Instance.ClientSign; }
		}

		public Guid ClientSign
		{
			get { return ClientSignManager.ClientSignGuid; }
		}

		public IProductionCollection Productions
		{
			get { return Instance.Productions; }
		}

		public IUpdateInstallLogCollection UpdateInstallLogs
		{
			get { return Instance.UpdateInstallLogs;}
		}

		internal static ProductionManagerImp Instance
		{
			get { return ProductionManagerImp.instance; }
		}

		public string CurrentChannel
		{
			get { return CurrentSku; }
		}

		internal static string DefaultSku
		{
			get { return ProductionManager.defaultSku; }
		}

		/// <summary>
		/// The setter ignores null or empty values and values equal to the stored one. Otherwise it
		/// stores the value lower-cased, makes it the current sku and persists it as the default
		/// registry value that LoadDownloaderSku reads back. The equality check runs before
		/// lower-casing, so setting "ABC" while "abc" is stored writes again.
		/// </summary>
		internal static string MemberSku
		{
			get
			{
				return memberSku;
			}
			set
			{
				if (!String.IsNullOrEmpty(value) && memberSku != value)
				{
					memberSku = value.ToLower();
					ProductionManager.CurrentSku = memberSku;
					ProductionManagerImp.instance.Productions.SaveDownloaderSku(memberSku);
				}
			}
		}

		/// <summary>
		/// Falls back from currentSku to memberSku to defaultSku; for example, with currentSku
		/// empty and memberSku "x", the getter returns "x".
		/// </summary>
		internal static string CurrentSku
		{
			get
			{
				if (!String.IsNullOrEmpty(currentSku))
					return currentSku;
				if (!String.IsNullOrEmpty(memberSku))
					return memberSku;
				return defaultSku;
			}
			set
			{
				currentSku = value;
			}
		}

		/// <summary>
		/// Sets the field without notifying UserOperationsManager, unlike the CurrentLanguage
		/// setter.
		/// </summary>
		internal static string CurrentLanguageInternal
		{
			get
			{
				return currentLanguage;
			}
			set
			{
				currentLanguage = value;
			}
		}

		/// <summary>
		/// Setting null or empty clears the override, so the getter reverts to the culture captured
		/// in defaultLanguage; every set is also pushed to UserOperationsManager.
		/// </summary>
		internal static string CurrentLanguage
		{
			get
			{
				if (!String.IsNullOrEmpty(currentLanguage))
					return currentLanguage;
				return defaultLanguage;
			}
			set
			{
				currentLanguage = value;
				UserOperationsManager.Instance.Language = value;
			}
		}

		public string ActiveLanguage
		{
			get
			{
				return CurrentLanguage;
			}
			set
			{
				CurrentLanguage = value;
			}
		}

		/// <summary>
		/// Adds the pair, or replaces the language when the id already has one.
		/// </summary>
		public static void SetProductLanguage(string pid, string language)
		{
			if (productLanguage.ContainsKey(pid)) {
				productLanguage[pid] = language;
			}
			else {
				productLanguage.Add(pid, language);
			}
		}

		/// <summary>
		/// Returns null when the id has no override.
		/// </summary>
		public static string GetProductLanguage(string pid)
		{
			string language = null;
			productLanguage.TryGetValue(pid, out language);
			return language;
		}

		#region IProductionRunningManager 成员

		public int RuningClientCount
		{
			get { return ExecutableInfo.runingAppCount; }
		}

		/// <summary>
		/// Recounts on every read by walking the whole collection.
		/// </summary>
		public int RuningProductionCount
		{
			get { 
				int ret = 0;
				foreach (Production item in this.Productions)
				{
					if (item.IsRunning)
						ret++;
				}
				return ret;
			}
		}
		#endregion

		#region IProductionRemoveManager Members

		public void LockServer(bool locked)
		{
			ExecutableInfo.LockServer(locked);
		}
		#endregion
	}

	class ProductionManagerImp
	{
		bool isDisposed;
		bool hasStarted;
		/// <summary>
		/// Built during static initialization, so the first access to Instance runs the
		/// constructor's synchronous Refresh of registry, XML and Uninstall data.
		/// </summary>
		internal static readonly ProductionManagerImp instance = new ProductionManagerImp();
		ProductionCollection productions;

		/// <summary>
		/// The collections are created before they are refreshed, because Refresh and GetProduction
		/// need the owner and the collection to already exist.
		/// </summary>
		public ProductionManagerImp()
		{
			this.productions = new ProductionCollection(this);
			this.updateInstallLogs = new UpdateInstallLogCollection();
			this.productions.Refresh();
			this.updateInstallLogs.Refresh();
			try
			{
				// 尝试设置最小进程内存
				Process.GetCurrentProcess().MaxWorkingSet = (IntPtr)(10 * 1024 * 1024);
			}
			catch
			{
				// 权限问题可能会抛出异常
			}
		}

		public string ClientSign
		{
			get { return ClientSignManager.ClientSign; }
		}

		/// <summary>
		/// Idempotent through isDisposed; it kills only the WAF production, which GetWAFProduction
		/// creates if it is absent.
		/// </summary>
		public void Dispose()
		{
			if (!isDisposed)
			{
				isDisposed = true;
				Production production = GetWAFProduction();
				if (production != null)
					production.Kill();
			}
		}

		public ProductionCollection Productions
		{
			get { return this.productions; }
		}

		InAppPurchaseLicenseUseManager licenseManager = new InAppPurchaseLicenseUseManager();
		public InAppPurchaseLicenseUseManager LicenseManager
		{
			get { return this.licenseManager; }
		}
		UpdateInstallLogCollection updateInstallLogs;
		public UpdateInstallLogCollection UpdateInstallLogs
		{
			get { return updateInstallLogs; }
		}

		/// <summary>
		/// Auto-login runs on the first call only; later calls in the same process do nothing.
		/// </summary>
		public void OnFirstProductionStart()
		{
			if (!hasStarted)
			{
				hasStarted = true;
				MemberServices.AutoLoginInternal();
			}
		}

		public void CheckWAFUpdate()
		{
		}

		#region Find
		public IProduction GetProduction(int pid, string id)
		{
			return this.Productions.GetProduction(pid, id);
		}

		/// <summary>
		/// Returns the first entry whose PID equals a nonzero pid, or whose Id equals packageName
		/// ignoring case under the current culture.
		/// </summary>
		public Production Find(int pid, string packageName)
		{
			foreach (Production item in this.Productions)
			{
				if ((pid != 0 && item.PID == pid)
					|| (!string.IsNullOrEmpty(packageName) && string.Equals(item.Id, packageName, StringComparison.CurrentCultureIgnoreCase)))
					return item;
			}
			return null;
		}

		public Production FindByVersion(int pid, string version)
		{
			foreach (Production item in this.Productions)
			{
				if ((pid != 0 && item.PID == pid) && item.VersionName != null)
				{
					Version myVersion = new Version(item.VersionName);
					string s = myVersion.ToString(3);
					if (version == s)
						return item;
				}
			}
			return null;
		}
		#endregion

		#region Install/Remove
		/// <summary>
		/// A nonzero pid overwrites the stored PID before OnInstall runs; the server configuration
		/// is fetched after every install.
		/// </summary>
		public IProduction Install(int pid, string id, string publisher, string name, string version, int versionCode, string path, string executablePath)
		{
			Production production = (Production)this.GetProduction(pid, id);
			if (pid != 0)
				production.PID = pid;

			bool hasInstall = production.IsInstalled;
			production.OnInstall(publisher, name, version, versionCode, path, executablePath);
			UserOperationsManager.FetchWASConfig();
			return production;
		}

		public void OnRemove(string id, string reason)
		{
			Production production = (Production)this.GetProduction(0, id);
			production.OnRemove(reason);
		}
		#endregion

		public Production GetWAFProduction()
		{
			 return this.productions.GetProduction(ProductionManager.WAFPID, ProductionManager.WAFAppId);
		}
	}

	/// <summary>
	/// Holds all production entries and keeps them in step with the registry, the XML store file,
	/// the system Uninstall key and the remote app list; reads and writes lock SyncRoot.
	/// </summary>
	[ComSourceInterfaces(typeof(IProductionManagerEventHandlers))]
	class ProductionCollection : SyncCustomCollection<Production, IProduction>, IProductionCollection, IProductionStoreable, IProductionManagerEvents
	{
		#region Fields
		internal const string ProductionNodeName = "Production";
		internal const string DefaultPublisher = "Syromex";
		/// <summary>
		/// Both paths sit under HKEY_LOCAL_MACHINE; on 64-bit Windows the constructor swaps them
		/// for the Wow6432Node equivalents.
		/// </summary>
		internal readonly string ProductionKeyPath = @"Software\Syromex";
		internal readonly string WCFCXKeyPath = @"Software\WafCX";
		string productionStorePath;
		ProductionManagerImp owner;
		#endregion

		public ProductionCollection(ProductionManagerImp owner)
		{
			this.autoClear = false;
			this.languageSensitive = true;
			this.owner = owner;
			this.productionStorePath = Syromex.AppFramework.Configuration.Config.ProductionStorePath;
			if (OSUtils.IsPlatformX64())
			{
				this.ProductionKeyPath = @"Software\Wow6432Node\Syromex";
				this.WCFCXKeyPath = @"Software\Wow6432Node\WafCX";
			}
		}

		public new IProduction this[int index]
		{
			get { return this.list[index]; }
		}

		/// <summary>
		/// Runs the remote list loader and the local load as one MultiAsyncTask on the shared
		/// scheduler; LoadRemoteApps merges the remote result, and the per-product languages are
		/// applied once the whole set completes.
		/// </summary>
		protected override IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
		{
			MultiAsyncTask mtasks = new MultiAsyncTask(null, userState);
			mtasks.Completed += new AsyncTaskCompletedEventHandler(mtasks_Completed);

			var remoteListLoader = new AppListLoadTask(MemberServices.LogonMemberId, ProductionPlatform.Windows);
			remoteListLoader.Completed += new AsyncTaskCompletedEventHandler(LoadRemoteApps);
			mtasks.Add(remoteListLoader);
			mtasks.Add(GetLoadLocalTask(null));
			WasRequestTask.Scheduler.Add(mtasks);
			return mtasks;
		}

		void mtasks_Completed(object sender, AsyncTaskCompletedEventArgs e)
		{
			foreach (var item in this)
			{
				string language = ProductionManager.GetProductLanguage(item.Id);
				if (!String.IsNullOrEmpty(language))
					item.Language = language;
			}
		}

		AsyncTask GetLoadLocalTask(object userState)
		{
			AsyncTask task = new AsyncTask(LoadLocal, null);
			return task;
		}

		bool LoadLocal(AsyncTask task, object userState)
		{
			this.Load();
			return true;
		}

		/// <summary>
		/// On success it maps existing entries by Id; maps.Add throws if two entries share an Id.
		/// Each property of the JSON result is an app object: unknown app_id values are added with
		/// pid 0 and then loaded, and known ones are reloaded. Remote additions use Add directly,
		/// so ProductionAdded is not raised. The stored sku is then reapplied and syncVersion is
		/// bumped so readers can see that the data changed.
		/// </summary>
		void LoadRemoteApps(object sender, AsyncTaskCompletedEventArgs e)
		{
			if (e.Status == TaskCompletedStatus.Success)
			{
				lock (this.SyncRoot)
				{
					Dictionary<string, Production> maps = new Dictionary<string, Production>();
					foreach (var item in this)
					{
						maps.Add(item.Id, item);
					}

					var apps = (Newtonsoft.Json.Linq.JObject)e.Result;
					foreach (var app in apps.Properties())
					{
						var appObj = (Newtonsoft.Json.Linq.JObject)app.Value;
						var appId = appObj.Value<string>("app_id");
						Production production;
						if (!maps.TryGetValue(appId, out production))
						{
							production = new Production(owner, this, 0, appId, string.Empty);
							this.Add(production);
							production.Load(appObj);
						}
						else
						{
							production.Load(appObj);
						}
					}
					LoadDownloaderSku(null);
				}
				syncState = SyncLoadState.Loaded;
				this.syncVersion++;
			}
			else
			{
				this.syncState = SyncLoadState.Error;
			}
		}

		/// <summary>
		/// Matches ignoring case under the invariant culture; GetProduction, by contrast, compares
		/// ids case-sensitively.
		/// </summary>
		public Production Find(string id)
		{
			foreach (Production item in this.list)
			{
				if (string.Equals(item.Id, id, StringComparison.InvariantCultureIgnoreCase))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Matches on PID alone only when id is empty; otherwise it needs an exact Id match. For
		/// example, GetProduction(5, "a") with one entry of PID 5 and Id "b" finds nothing and adds
		/// a new entry.
		/// </summary>
		public Production GetProduction(int pid, string id)
		{
			foreach (Production item in this)
			{
				if (((pid != 0 && item.PID == pid && string.IsNullOrEmpty(id)) || item.Id == id))
				{
					if (string.IsNullOrEmpty(item.Id))
						item.Id = id;
					return item;
				}
			}
			Production production = this.AddProduction(pid, id);
			return production;
		}

		#region IProductionCollection 成员
		IProduction IProductionCollection.Find(string id)
		{
			return Find(id);
		}

		public bool Contains(int id)
		{
			foreach (Production item in this.list)
			{
				if (item.PID == id)
					return true;
			}
			return false;
		}

		void IProductionCollection.Remove(IProduction item)
		{
			Remove(item);
		}

		#endregion

		public Production FindByLocation(string location)
		{
			foreach (Production item in this.list)
			{
				if (PathUtils.PathEqual(item.InstallPath, location))
					return item;
			}
			return null;
		}

		/// <summary>
		/// The WAF entry is created right after Clear, so it is the first item; SaveToXml relies on
		/// this when it checks this[0].
		/// </summary>
		public void Refresh()
		{
			this.Clear();
			this.GetProduction(ProductionManager.WAFPID, ProductionManager.WAFAppId);
			this.Load();
		}

		public bool RequestLoad(InstallableInfo production)
		{
			this.Load();
			return true;
		}

		/// <summary>
		/// The whole collection is rewritten to XML, then this one entry's registry keys are
		/// deleted; the result is true if either step succeeded.
		/// </summary>
		public bool RequestDelete(InstallableInfo installInfo)
		{
			bool ret = SaveToXml();
			Production production = installInfo as Production;
			if (production != null)
				ret |= SaveToRegistry(production, true);
			return ret;
		}

		/// <summary>
		/// Same as RequestDelete, but writes this entry's registry key instead of deleting it.
		/// </summary>
		public bool RequestSave(InstallableInfo installInfo)
		{
			bool ret = SaveToXml();
			Production production = installInfo as Production;
			if (production != null)
				ret |= SaveToRegistry(production, false);
			return ret;
		}

		/// <summary>
		/// The registry is read first and then XML, and Production.Load lets later sources
		/// overwrite fields. The Uninstall pass only updates entries already present, and the sku
		/// is applied last so it covers every entry.
		/// </summary>
		public bool Load()
		{
			lock (this.SyncRoot)
			{
				LoadFromRegistry();
				LoadFromXml();
				LoadFromSysUninstall();
				LoadDownloaderSku(null);
				return true;
			}
		}

		/// <summary>
		/// External resolution is disabled before loading. A store holding no Production nodes is
		/// rewritten when the collection has more than the WAF entry. Any load error deletes the
		/// file, so the next save recreates it.
		/// </summary>
		void LoadFromXml()
		{
			lock (this.SyncRoot)
			{
				if (File.Exists(productionStorePath))
				{
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.XmlResolver = null;
						doc.Load(productionStorePath);
						XmlElement root = doc.DocumentElement;
						XmlElement eltProduction = (XmlElement)XmlElementHelper.FindChild(root, "Productions");
						if (eltProduction != null)
						{
							XmlProductStore pstore = new XmlProductStore(eltProduction);
							if (LoadFromXml(pstore) == 0)
							{
								if (this.Count > 1)
									this.SaveToXml();
							}
						}
					}
					catch (Exception ex)
					{
						Loger.Write("Load Production List Error: ", ex);
						FileUtils.SafeDeleteFile(productionStorePath);
					}
				}
				else
				{
					if (this.Count > 1)
						this.SaveToXml();
				}
			}
		}

		/// <summary>
		/// Writes the sku as the key's default (unnamed) value, creating the key if needed; errors
		/// are only logged.
		/// </summary>
		internal void SaveDownloaderSku(string sku)
		{
			try {
				using (var skuKey = Registry.LocalMachine.CreateSubKey(WCFCXKeyPath)) {
					if (skuKey != null) {
						skuKey.SetValue(string.Empty, sku);
					}
				}
			}
			catch (Exception ex) {
				Loger.Write("Save Sku Error: ", ex);
			}
		}

		/// <summary>
		/// A non-empty default value becomes memberSku directly, with no lower-casing or
		/// persisting, and is applied to every entry, or only to the entry whose Id equals pid.
		/// Otherwise each named string value is treated as the sku for the production with that id.
		/// For example, value "app1"="s1" sets Find("app1").Sku to "s1", unless that entry already
		/// has an InternalSku.
		/// </summary>
		internal void LoadDownloaderSku(string pid)
		{
			try
			{
				using (RegistryKey skuKey = Registry.LocalMachine.OpenSubKey(WCFCXKeyPath, false))
				{
					if (skuKey != null)
					{
						ProductionManager.memberSku = skuKey.GetValue(string.Empty) as string;
						if (!string.IsNullOrEmpty(ProductionManager.memberSku))
						{
							foreach (Production production in this)
							{
								if (string.IsNullOrEmpty(pid) || string.Equals(pid, production.Id, StringComparison.Ordinal))
									production.Sku = ProductionManager.memberSku;
							}
						}
						else
						{
							string[] names = skuKey.GetValueNames();
							if (names != null)
							{
								foreach (string name in names)
								{
									if (skuKey.GetValueKind(name) == RegistryValueKind.String)
									{
										string sku = skuKey.GetValue(name) as string;
										if (!string.IsNullOrEmpty(sku))
										{
											if (string.IsNullOrEmpty(pid) || name == pid)
											{
												Production production = Find(name);
												if (production != null && string.IsNullOrEmpty(production.InternalSku))
													production.Sku = sku;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Loger.Write("Load LoadDownloaderSku Error: ", ex);
			}
		}

		/// <summary>
		/// Opens the key read-only; a missing key leaves the collection unchanged and errors are
		/// only logged.
		/// </summary>
		void LoadFromRegistry()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductionKeyPath, false))
				{
					if (key != null)
					{
						RegistryProductStore pstore = new RegistryProductStore(key);
						LoadFromReg(pstore);
					}
				}
			}
			catch (Exception ex)
			{
				Loger.Write("Load Production List Error: ", ex);
			}
		}

		int LoadFromXml(IProductionStoreNode store)
		{
			int count = 0;
			foreach (IProductionStoreNode node in store.Childrens)
			{
				if (string.Equals(node.Name, ProductionNodeName, StringComparison.CurrentCultureIgnoreCase))
				{
					count++;
					int pid = Convert.ToInt32(node.GetValue("PID", 0));
					string id = Convert.ToString(node.GetValue("Id", string.Empty));
					if (!string.IsNullOrEmpty(id) && (id != ProductionManager.WAFAppId))
					{
						Production p = (Production)this.GetProduction(pid, id);
						if (p != null)
							p.Load(node);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// One subkey with a fixed name is deleted (failures ignored) and skipped. Every other
		/// subkey that has an Id yields or updates an entry, and each opened node is disposed in
		/// finally.
		/// </summary>
		void LoadFromReg(IProductionStoreNode store)
		{
			IProductionStoreNode node;
			foreach (string name in store.GetChildren())
			{
				if (string.Equals(name, "Syromex Passport", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						store.DeleteChildren(name);
					}
					catch
					{
					}
					continue;
				}
				node = store.OpenChild(name);
				try
				{
					if (node != null)
					{
						int pid = Convert.ToInt32(node.GetValue("PID", 0));
						string id = Convert.ToString(node.GetValue("Id", string.Empty));
						if (!string.IsNullOrEmpty(id))
						{
							Production p = (Production)this.GetProduction(pid, id);
							if (p != null)
								p.Load(node);
						}
					}
				}
				finally
				{
					if (node != null)
						node.Dispose();
				}
			}
		}

		/// <summary>
		/// The Uninstall path is chosen by platform so that 32-bit entries are read on 64-bit
		/// Windows.
		/// </summary>
		void LoadFromSysUninstall()
		{
			try
			{
				string uninstallKeyPath;
				if (OSUtils.IsPlatformX64())
				{
					uninstallKeyPath = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
				}
				else
				{
					uninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
				}
				using (var key = Registry.LocalMachine.OpenSubKey(uninstallKeyPath, false))
				{
					if (key != null)
					{
						var pstore = new RegistryProductStore(key);
						LoadFromSysUninstall(pstore);
					}
				}
			}
			catch (Exception ex)
			{
				Loger.Write("Load Production List Error: ", ex);
			}
		}

		/// <summary>
		/// Uses only Uninstall entries that have a DisplayName and a Publisher equal to
		/// DefaultPublisher ignoring case; they are matched to existing entries by install path and
		/// never create new ones.
		/// </summary>
		void LoadFromSysUninstall(IProductionStoreNode store)
		{
			IProductionStoreNode node;
			foreach (string name in store.GetChildren())
			{
				node = store.OpenChild(name);
				try
				{
					if (node != null)
					{
						var productName = System.Convert.ToString(node.GetValue("DisplayName", ""));
						var publisher = System.Convert.ToString(node.GetValue("Publisher",""));
						var installLocation = System.Convert.ToString(node.GetValue("InstallLocation", ""));

						if (!string.IsNullOrEmpty(productName) 
							&& !string.IsNullOrEmpty(publisher) 
							&& string.Equals(publisher, DefaultPublisher, StringComparison.InvariantCultureIgnoreCase))
						{
							Production p = this.FindByLocation(installLocation);
							if (p != null)
								p.LoadFromUninstall(node);
						}
					}
				}
				finally
				{
					if (node != null)
						node.Dispose();
				}
			}
		}

		/// <summary>
		/// Both stores are written, but only the XML result is returned.
		/// </summary>
		public bool Save()
		{
			bool ret = SaveToRegistry();
			ret = SaveToXml();
			return ret;
		}

		/// <summary>
		/// Builds a fresh document each time and overwrites the file, so entries no longer in the
		/// collection disappear from it; a collection holding only the WAF entry writes nothing and
		/// reports success.
		/// </summary>
		bool SaveToXml()
		{
			lock (SyncRoot)
			{
				bool ret = false;
				try
				{
					if (this.Count == 1 && this[0].Id == ProductionManager.WAFAppId)//仅有WAF保存时需要忽略
						return true;
					Loger.WriteLine(String.Format("SaveToXml({0})", productionStorePath), LogLevel.Trace);
					FileInfo file = new FileInfo(productionStorePath);
					if (!file.Directory.Exists)
					{
						file.Directory.Create();
					}
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					XmlElement root = doc.CreateElement("ProductionManager");
					doc.AppendChild(root);
					XmlElement eltProduction = XmlElementHelper.CheckAddChild(root, "Productions");
					XmlProductStore pstore = new XmlProductStore(eltProduction);
					ret = this.SaveToXml(pstore);
					if (ret)
					{
						doc.Save(productionStorePath);
						ret = true;
					}
				}
				catch (Exception ex)
				{
					Loger.Write("Save Productions Error: ", ex);
					ret = false;
				}
				return ret;
			}
		}

		/// <summary>
		/// Writes only for administrators and only into an existing key; if the key is absent, it
		/// returns false without creating it.
		/// </summary>
		bool SaveToRegistry()
		{
			bool ret = false;
			try
			{
				if (OSUtils.IsAdminUser)
				{
					using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductionKeyPath, true))
					{
						if (key != null)
						{
							RegistryProductStore pstore = new RegistryProductStore(key);
							ret = SaveToReg(pstore);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Loger.Write("SaveToRegistry Error: ", ex);
			}
			return ret;
		}

		/// <summary>
		/// The subkey is named by Id, except for WAF, which uses Name. A removal also deletes keys
		/// named after Name and InstallProductName, and those extra results are ignored.
		/// </summary>
		bool SaveToRegistry(Production production, bool remove)
		{
			string subKeyName = production.Id;
			if (production.IsWAF)
				subKeyName = production.Name;
			bool ret = SaveToRegistry(production, subKeyName, remove);
			if (remove && !production.IsWAF)
			{
				// 无条件以产品名称删除一次
				SaveToRegistry(production, production.Name, true);
				if (production.InstallProductName != production.Name)
					SaveToRegistry(production, production.InstallProductName, true);
			}
			return ret;
		}

		/// <summary>
		/// DeleteSubKeyTree throws when the key does not exist; the exception is logged and false
		/// is returned.
		/// </summary>
		private bool SaveToRegistry(Production production, string keyName, bool remove)
		{
			try
			{
				if (production == null || string.IsNullOrEmpty(keyName))
					return false;
				if (OSUtils.IsAdminUser)
				{
					using (RegistryKey parent = Registry.LocalMachine.OpenSubKey(ProductionKeyPath, true))
					{
						if (parent != null)
						{
							if (remove)
							{
								parent.DeleteSubKeyTree(keyName);
								return true;
							}
							else
							{
								using (RegistryKey subKey = parent.CreateSubKey(keyName))
								{
									RegistryProductStore pstore = new RegistryProductStore(subKey);
									production.Save(pstore);
									return true;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Loger.Write("Load Production Error: ", ex);
			}
			return false;
		}

		/// <summary>
		/// Writes one child per entry, named by Id and including WAF, and keeps going when a child
		/// cannot be created, returning false in that case.
		/// </summary>
		internal bool SaveToReg(IProductionStoreNode store)
		{
			bool ret = true;
			foreach (Production item in this)
			{
				IProductionStoreNode node = store.CreateChild(item.Id);
				try
				{
					if (node != null)
					{
						item.Save(node);
					}
					else
					{
						ret = false;
					}
				}
				finally
				{
					if (node != null)
						node.Dispose();
				}
			}
			return ret;
		}

		/// <summary>
		/// Skips WAF and writes each other entry as a "Production" node, the name that LoadFromXml
		/// looks for.
		/// </summary>
		internal bool SaveToXml(IProductionStoreNode store)
		{
			bool ret = true;
			foreach (Production item in this)
			{
				if (item.IsWAF)
					continue;
				IProductionStoreNode node = store.CreateChild(ProductionNodeName);
				if (node != null)
				{
					item.Save(node);
				}
				else
				{
					ret = false;
				}
			}
			return ret;
		}

		#region IProductionCollection 成员
		/// <summary>
		/// Sets the default publisher, applies any stored sku for this id, and raises
		/// ProductionAdded after the entry is in the list.
		/// </summary>
		public Production AddProduction(int pid, string id)
		{
			Production product = new Production(this.owner, this, pid, id, string.Empty);
			product.Publisher = DefaultPublisher;
			this.Add(product);
			LoadDownloaderSku(id);
			OnAdded(product);
			return product;
		}

		#endregion

		#region IProductionManagerEvents 成员
		public void OnAdded(Production item)
		{
			ProductionEventArgs e = new ProductionEventArgs(item);
			ProductionAdded = (IProductionEventHandler)DelegateHelper.Call(ProductionAdded, this, e);
		}

		public void OnRemoved(Production item)
		{
			ProductionEventArgs e = new ProductionEventArgs(item);
			ProductionRemoved = (IProductionEventHandler)DelegateHelper.Call(ProductionRemoved, this, e);
		}

		public event IProductionEventHandler ProductionAdded;
		public event IProductionEventHandler ProductionRemoved;
		#endregion
	}

	/// <summary>
	/// Caches the resolved addresses of one host for 30 minutes; instances are shared through
	/// hostCache, keyed by the URI host.
	/// </summary>
	sealed class DownloadHost
	{
		System.TimeSpan expires = new TimeSpan(0, 30, 0);
		internal string host;
		DateTime cacheTime;
		object sync = new object();
		List<HostInfo> ips;
		DownloadHost(string host)
		{
			this.ips = new List<HostInfo>();
			this.host = host;
		}

		/// <summary>
		/// An address that has never been handed out (UseCount 0) is taken first. Otherwise the
		/// fastest address not in ignoreIPAddr wins, with the lower UseCount breaking ties: at
		/// speed 5, an address used once beats one used twice. Contains compares HostInfo
		/// references, and the result is null when nothing is left.
		/// </summary>
		public HostInfo GetHostInfo(List<HostInfo> ignoreIPAddr)
		{
			lock (this.sync)
			{
				HostInfo find = ips.Find(delegate(HostInfo x)
				{
					return x.UseCount == 0;
				});
				if (find == null)
				{
					foreach (HostInfo item in ips)
					{
						if (ignoreIPAddr.Contains(item))
							continue;
						if (find == null || item.Speed > find.Speed ||
							(item.Speed == find.Speed && item.UseCount < find.UseCount))
							find = item;
					}
				}
				if (find != null)
					find.UseCount += 1;
				return find;
			}
		}

		/// <summary>
		/// Re-resolves when the list is empty or older than expires; the new HostInfo objects start
		/// with UseCount and Speed at zero.
		/// </summary>
		public bool Init()
		{
			lock (this.sync)
			{
				if (this.ips.Count == 0 ||
					(DateTime.Now - this.cacheTime) > this.expires)
				{
					this.ips.Clear();
					foreach (IPAddress item in DnsHelper.GetAllHostAddresses(this.host))
					{
						this.ips.Add(new HostInfo() { IPAddress = item });
					}
					this.cacheTime = DateTime.Now;
				}
			}
			return ips.Count > 0;
		}

		static SynchronizedCache<string, DownloadHost> hostCache = new SynchronizedCache<string, DownloadHost>();
		/// <summary>
		/// new Uri throws on a malformed url; an unseen host gets a new instance, which is cached
		/// for later calls.
		/// </summary>
		public static DownloadHost Get(string url)
		{
			Uri uri = new Uri(url);
			DownloadHost ret = hostCache.Read(uri.Host);
			if (ret == null)
			{
				ret = new DownloadHost(uri.Host);
				hostCache.Add(uri.Host, ret);
			}
			return ret;
		}
	}

	class HostInfo
	{
		public int UseCount { get;set;}
		public IPAddress IPAddress { get; set; }

		public double Speed { get; private set; }

		/// <summary>
		/// Size is divided by 8192 in integer arithmetic and then by the seconds, so 81920 over 2
		/// seconds gives 10/2 = 5. A Speed of 0 counts as no sample; later samples are averaged
		/// with the previous value, so 5 and then 9 gives 7.
		/// </summary>
		public void UpdateSpeed(TimeSpan elapseTime, long size)
		{
			double speed = 0;
			if (elapseTime.TotalSeconds > 0)
				speed = (size / 8192) / elapseTime.TotalSeconds;
			if (this.Speed == 0)
				this.Speed = speed;
			else
				this.Speed = (speed + this.Speed) / 2;
		}
	}
}

#pragma warning restore 618
