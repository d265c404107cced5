/*
 * Holds and persists one product's install record: path, dates, SKU, dependencies and
 * customization, on top of BaseModuleInfo. Load and Save map fields to named values in a store
 * node, using the same keys and date format, so a saved record loads back. OnInstall and OnRemove
 * change fields and then write through the storable with RequestSave. Readers fall back to related
 * values when a field is empty.
 */
namespace Syromex.AppFramework.Services
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Collections.Generic;

	using Newtonsoft.Json;

    using Syromex.AppFramework.Common;

	internal class InstallableInfo : BaseModuleInfo, IInstallable, IVersionedInstallable
	{
		protected IProductionStoreable storable;

		protected string installPath;
		/// <summary>
		/// Set by the derived executable class from the first running process; it is held here so
		/// RealRunningPath can expose it.
		/// </summary>
		protected string realRunningPath;
        protected DateTime installDate;
        protected DateTime originalInstallDate;
		protected ModuleType moduleType;
		protected string sku;
		protected bool isCustomized;
		protected Dictionary<string, string> dicOrderPage;
		protected bool tipsEnable;
		protected string installProductName;

		protected string[] dependencies = new string[0];
	    /// <summary>
	    /// File under the install path that OnInstall reads the page customization from.
	    /// </summary>
	    protected string customizationFileName = "Customization.xml";

		public InstallableInfo(IProductionStoreable storable, string id, string name)
            : base(id, name)
		{
			this.storable = storable;
		}

		public virtual bool Refresh()
		{
			// False when there is no storable; otherwise the storable's load result.
			return storable != null && storable.RequestLoad(this);
		}

		public bool RequestSave()
		{
			bool bResult = false;

			if (storable != null)
			{
				bResult = storable.RequestSave(this);
			}
			return bResult;
		}

        public bool RequestRemove()
        {
			return storable != null && storable.RequestDelete(this);
        }

		public virtual bool OnInstall(string publisher, string name, string newVersionName, int newVersionCode,
			string installPath, string executablePath)
        {
			this.publisher = publisher;

			// A name already set is kept; installProductName always takes the name given at
			// install and serves as Name's fallback.
			if (string.IsNullOrEmpty(this.name))
			{
				this.name = name;
			}
			installProductName = name;
			this.installPath = installPath;

		    if (!string.IsNullOrEmpty(newVersionName))
		    {
		        // Normalizes the version text, for example "1, 2, 3" becomes "1.2.3"; the version
		        // is then assigned only if it is higher than the current one.
		        newVersionName = newVersionName.Replace(',', '.').Replace(" ", "");
		    }

            if (version.CompareTo(newVersionName, newVersionCode) < 0)
            {
                version.Assign(newVersionName, newVersionCode);
            }

            installDate = DateTime.Now;
            // The original install date is set only on the first install and survives reinstalls
            // and OnRemove.
            if (originalInstallDate == DateTime.MinValue)
            {
                originalInstallDate = DateTime.Now;
            }
			dicOrderPage = CustomizedFileUtils.LoadConfigFromCustomerizationXml(Path.Combine(installPath, customizationFileName), out tipsEnable);
			// Customization counts as present when the XML yields at least one entry.
			isCustomized = dicOrderPage.Count > 0;
		   
            bool bResult = RequestSave();
            return bResult;
        }

        public virtual bool OnRemove(string reason)
        {
			// Clears version, date, path and customization, but keeps publisher, SKU and the
			// original install date, then saves.
			version.Name = string.Empty;
			version.Code = 0;
			installDate = DateTime.MinValue;
			installPath = string.Empty;
			isCustomized = false;
			dicOrderPage = new Dictionary<string, string>();
            bool bResult = RequestSave();
            return bResult;
        }
	    public override void Load(IProductionStoreNode node)
        {
            base.Load(node);

            //path
			string strInstallPath = Convert.ToString(node.GetValue("InstallPath", string.Empty));
            if (!string.IsNullOrEmpty(strInstallPath))
            {
				// As with the executable path, an existing install path is replaced only if the
				// stored directory exists.
				if (!string.IsNullOrEmpty(installPath))
				{
					if (Directory.Exists(strInstallPath))
					{
						installPath = strInstallPath;
					}
				}
				else
				{
					installPath = strInstallPath;
				}
            }

			string sku = Convert.ToString(node.GetValue("Sku", string.Empty));
			if (!string.IsNullOrEmpty(sku))
			{
                this.sku = sku;
			}

            // Install date
            string strInstallDate = Convert.ToString(node.GetValue("InstallInfo", string.Empty));
			if (!string.IsNullOrEmpty(strInstallDate))
			{
                if (!DateTimeUtils.TryDateTimeFromString(strInstallDate, DateTimeStyles.AssumeLocal, out installDate))
                {
                    DateTime.TryParseExact(strInstallDate, "dd/MM/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
                }
			}

			strInstallDate = Convert.ToString(node.GetValue("InstallDate", string.Empty));
			if (!string.IsNullOrEmpty(strInstallDate))
			{
			    if (!DateTimeUtils.TryDateTimeFromString(strInstallDate, DateTimeStyles.AssumeLocal, out installDate))
			    {
			        DateTime.TryParseExact(strInstallDate, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate);
			    }
			}

            string strOriginalDate = Convert.ToString(node.GetValue("OriginalInstallDate", string.Empty));
			if (!string.IsNullOrEmpty(strOriginalDate))
			{
			    if (!DateTimeUtils.TryDateTimeFromString(strOriginalDate, DateTimeStyles.AssumeLocal, out originalInstallDate))
			    {
			        DateTime.TryParseExact(strOriginalDate, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out originalInstallDate);
			    }
			}

			using (IProductionStoreNode dependenciesNode = node.OpenChild("Dependencies"))
			{
				// Dependencies are replaced only when the child node exists; each child's default
				// value becomes one entry, whatever the child's name.
				if (dependenciesNode != null)
				{
					List<string> depList = new List<string>();
					var iterc = dependenciesNode.Childrens;
					if (iterc != null)
					{
						foreach (IProductionStoreNode item in iterc)
						{
							depList.Add(item.GetValue(string.Empty, string.Empty));
						}
					}
					
					dependencies = depList.ToArray();
				}
			}

			// Reset first, so a record without customization JSON, or with JSON that fails to
			// parse, loads as not customized.
			isCustomized = false;
			{
				string dicConfigJson = Convert.ToString(node.GetValue("Customization", string.Empty));
				if (!string.IsNullOrEmpty(dicConfigJson))
				{
					try
					{
						dicOrderPage = JsonConvert.DeserializeObject<Dictionary<string, string>>(dicConfigJson);
						if (dicOrderPage.Count > 0)
						{
							isCustomized = true;
						}
					}
					catch (Exception er)
					{
						Loger.Write(er);
					}
				}
			}

			// A missing key defaults to 1, so tips are enabled unless 0 or another value is
			// stored.
			int nTipsEnable = Convert.ToInt16(node.GetValue("TipsEnable", 1));
			tipsEnable = nTipsEnable == 1 ? true : false;
		}

        public override void Save(IProductionStoreNode node)
        {
            base.Save(node);

            // installation paths
			node.SetValue("InstallPath", installPath);
			// Both dates use the "s" sortable invariant format, which Load's fallback parse
			// accepts.
			node.SetValue("InstallDate", installDate.ToString("s", CultureInfo.InvariantCulture));
			node.SetValue("OriginalInstallDate", originalInstallDate.ToString("s", CultureInfo.InvariantCulture));
			node.SetValue("Sku", sku);
			node.SetValue("TipsEnable", TipsEnable ? 1 : 0);

			using (IProductionStoreNode depsNode = node.CreateChild("Dependencies"))
			{
				foreach (string dep in dependencies)
				{
					// Each dependency becomes a "Dependency" child holding its value as the
					// default, which Load reads back in order.
					IProductionStoreNode depNode = depsNode.CreateChild("Dependency");
					depNode.SetValue(string.Empty, dep);
				}
			}

			try
			{
				string strDicConfig = string.Empty;
				// An empty string is written when there is no customization, which Load treats as
				// none.
				if (dicOrderPage != null && dicOrderPage.Count > 0)
				{
					strDicConfig = JsonConvert.SerializeObject(dicOrderPage);
				}
				node.SetValue("Customization", strDicConfig);
			}
			catch (Exception er)
			{
				Loger.Write(er);
			}
		}

		public virtual bool IsInstalledVersion(string versionName, int versionCode)
		{
			// The base rule requires the product to be installed and its version to compare equal
			// to the requested one.
			return IsInstalled && this.CompareVersion(versionName, versionCode) == 0;
		}
		
		internal ModuleType ModuleType
		{
			get
			{
				return moduleType;
			}
		}

		public string RealRunningPath
		{
			get
			{
				return realRunningPath;
			}
			internal set
			{
				realRunningPath = value;
			}
		}

		public override string Name
		{
			get
			{
				string strName = base.Name;
				if (string.IsNullOrEmpty(strName))
				{
					strName = installProductName;
				}
				return strName;
			}
			set
			{
				base.Name = value;
			}
		}

	    public string InstallProductName
        {
            get
            {
                if (!string.IsNullOrEmpty(installProductName))
                {
                    return installProductName;
                }
                return this.name;
            }
        }
		
		public string InstallPath
		{
			get
			{
				return installPath;
			}
		}
		
		public DateTime InstallDate
		{
			get
			{
				return installDate;
			}
		}

	    public DateTime OriginalInstallDate
	    {
	        get
	        {
                if (originalInstallDate == DateTime.MinValue)
                {
                    return installDate;
                }
                else
                {
                    return originalInstallDate;
                }
	        }
	    }

		public string InternalSku
		{
			get
			{
				return sku;
			}
		}

		public string Sku
		{
			get
			{
				if (string.IsNullOrEmpty(sku))
				{
					return ProductionManager.DefaultSku;
				}
				return sku;
			}
			set
			{
				if (!string.IsNullOrEmpty(value) && value != sku)
				{
					sku = value;
				}
			}
		}

		public bool HasVersion
		{
			get
			{
				// Requires an existing install directory and a version greater than "0.0"/0, so
				// OnRemove, which zeroes the version, makes this false.
				return !string.IsNullOrEmpty(installPath) && Directory.Exists(installPath) &&
					this.CompareVersion("0.0", 0) > 0;
			}
		}

		public virtual bool IsInstalled
		{
			get
			{
				// The IsWAFModule ids always count as installed.
				return IsWAFModule || HasVersion;
			}
		}

        public bool IsWAF
        {
            get
            {
				return id == "com.syromex.waf";
            }
        }

        public bool IsWAFModule
        {
            get
            {
				return id == "com.syromex.waf" || id == "com.syromex.waf.updater";
            }
        }

		public string[] Dependencies
		{
			get
			{
				return dependencies;
			}
			set
			{
				// Null or empty arrays are ignored; any other array is stored and saved at once.
				if (value != null && value.Length > 0)
				{
					dependencies = value;
					if (storable != null)
					{
						storable.RequestSave(this);
					}
				}
			}
		}

		public bool IsCustomized
		{
			get
			{
				return isCustomized;
			}
		}

		public bool TipsEnable
		{
			get
			{
				return tipsEnable;
			}
		}
	}
}
