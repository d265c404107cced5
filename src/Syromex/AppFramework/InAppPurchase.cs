/*
 * Keeps the in-app purchase entries of one production and moves them between JSON, a store node, a
 * local cache file and a service request. InAppPurchase carries one entry's fields; its Load and
 * Save methods map them to and from JSON keys and store-node keys. InAppPurchaseCollection fills
 * itself from the cache file and from an AppInfoGetTask. When that task succeeds, the result goes
 * to the owner production and the current list is written back to the cache file. Both classes
 * share the owner IProduction, whose Id selects the cache file path.
 */
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
	/// <summary>
	/// Represents an In-App Purchase product.
	/// </summary>
	internal class InAppPurchase : NamespaceIdInfo, IInAppPurchase, IInAppPurchaseAddInfo
	{
		/// <summary>
		/// Production this entry belongs to; its member id, Id, install path and language feed the
		/// tasks and the customization lookup.
		/// </summary>
		private IProduction owner;
		private InAppPurchaseOptionCollection options;
        private InAppPurchaseBundleCollection bundles;
		private string learnMoreUrl;
		private int numberOfBuy;
		private string priceType;
		private string trialHint;
		private string trialCompareUrl;
        private string payRedirectUrl;
		private bool isFree;
		private bool isBuiltin;
		private int isAppson;
		private string[] mutexInAppPurchase;
		private string[] mutexProductions;
		private int selectedOptionId;
		private bool trial_display;
		private bool auth_display;
        private bool is_bundle;
        private string agentOrderKey;
		private bool is_StopRenew;
		private string stopRenew_Url = "";
        /// <summary>
        /// Initializes a new instance of the <see cref="InAppPurchase"/> class.
        /// </summary>
        /// <param name="owner">The owner production.</param>
        public InAppPurchase(IProduction owner)
		{
            this.owner = owner;
            this.options = new InAppPurchaseOptionCollection(this);
            this.bundles = new InAppPurchaseBundleCollection(this);
			// Empty arrays rather than null, so Save and the getters work before any JSON is
			// loaded.
			this.mutexInAppPurchase = new string[] { };
			this.mutexProductions = new string[] { };
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="InAppPurchase"/> class.
        /// </summary>
        /// <param name="owner">The owner production.</param>
        /// <param name="id">Id of the in-app purchase.</param>
        /// <param name="name">Name of the in-app purchase.</param>
        public InAppPurchase(IProduction owner, string id, string name)
            : this(owner)
        {
            this.id = id;
            this.name = name;
        }
		
        /// <summary>
        /// Loads the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
		internal void Load(JObject node)
		{
			// Missing keys read as null or 0, and all fields outside this group keep their values
			// when a key is absent.
			this.id = node.Value<string>("function_id");
			this.name = node.Value<string>("function_name");

			// The first non-empty of function_desc and description wins; if both are empty the
			// existing description is kept.
			string value = StringUtils.SplitLines(node.Value<string>("function_desc"));
			if (string.IsNullOrEmpty(value))
			{
				value = StringUtils.SplitLines(node.Value<string>("description"));
			}
			if (!string.IsNullOrEmpty(value))
			{
				this.description = value;
			}

			// Same fallback for the picture: function_icon, then icon, else the current pictureUrl
			// stays.
			string item = node.Value<string>("function_icon");
			if (string.IsNullOrEmpty(item))
			{
				item = node.Value<string>("icon");
			}
			if (!string.IsNullOrEmpty(item))
			{
				this.pictureUrl = item;
			}

			this.learnMoreUrl = node.Value<string>("more_href");
			this.priceType = node.Value<string>("price_type");
			this.trialHint = node.Value<string>("function_trial_hint");
			this.trialCompareUrl = node.Value<string>("trial_compare_page");
            this.payRedirectUrl = node.Value<string>("pay_redirect_url");

			// When a license key is present, the flag, mutex, display, bundle and redirect fields
			// below are skipped and keep their current values.
			if (node["license"] == null)
			{
				this.isFree = node.Value<int>("is_free") == 1;
				this.isBuiltin = node.Value<int>("is_builtin") == 1;
				this.isAppson = node.Value<int>("isappson");

				// Each mutex array is replaced only when the JSON holds an array; otherwise the
				// previous contents, empty by default, remain.
				JArray node2 = node.Value<JArray>("mutex_function");
				if (node2 != null)
				{
					this.mutexInAppPurchase = new string[node2.Count];

					for (int i = 0; i < node2.Count; ++i)
					{
						this.mutexInAppPurchase[i] = node2[i].Value<string>();
					}
				}

				JArray node3 = node.Value<JArray>("mutex_trial_app");
				if (node3 != null)
				{
					this.mutexProductions = new string[node3.Count];

					for (int i = 0; i < node3.Count; ++i)
					{
						this.mutexProductions[i] = node3[i].Value<string>();
					}
				}
				
                this.trial_display = node.Value<int>("trial_display") == 1;
                this.auth_display = node.Value<int>("auth_display") == 1;
                // is_bundle is parsed only when it holds non-whitespace text; an empty or missing
                // value leaves the current flag unchanged.
                if (!StringUtils.IsNullOrWhiteSpace(node.Value<string>("is_bundle")))
                {
                    this.is_bundle = node.Value<int>("is_bundle") == 1;
                }
				
				//外部购买跳转
                if (node["buy_redirect_key"] != null)
                {
                    this.agentOrderKey = node.Value<string>("buy_redirect_key");
                }
			}
			// cancel_renew counts only if it has child values, and each of its two keys is applied
			// on its own, so one can be updated without the other.
			JToken jtCancel = node["cancel_renew"];
			if (jtCancel != null && jtCancel.HasValues)
			{
				if (jtCancel["cancel_switch"] != null)
				{
					is_StopRenew = jtCancel.Value<int>("cancel_switch") == 1;
				}
				if (jtCancel["cancel_link"] != null)
				{
					stopRenew_Url = jtCancel.Value<string>("cancel_link");
				}
			}
		}
		
        /// <summary>
        /// Saves to the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        internal void Save(JObject node)
        {
            // Writes description and icon under the fallback keys that Load(JObject) also reads,
            // and writes no license key, so a saved node loads back through the full flag branch.
            node["function_id"] = this.id;
            node["function_name"] = this.name;
            node["description"] = this.description;
            node["icon"] = this.pictureUrl;

            node["more_href"] = this.learnMoreUrl;
            node["price_type"] = this.priceType;
			node["function_trial_hint"] = this.trialHint;
            node["trial_compare_page"] = this.trialCompareUrl;
            node["pay_redirect_url"] = this.payRedirectUrl;
            node["is_free"] = isFree ? 1 : 0;
            node["is_builtin"] = isBuiltin ? 1 : 0;
            node["isappson"] = isAppson;

			{
				JArray dest = new JArray();

				foreach (string id in mutexInAppPurchase)
				{
					dest.Add(id);
				}

				node["mutex_function"] = dest;
			}

			{
				JArray dest = new JArray();

				foreach (string id in mutexProductions)
				{
					dest.Add(id);
				}

                node["mutex_trial_app"] = dest;
                node["trial_display"] = trial_display ? 1 : 0;
                node["auth_display"] = auth_display ? 1 : 0;
                // is_bundle is always written as 1 or 0, so on reload it is non-blank and gets
                // parsed.
                node["is_bundle"] = is_bundle ? 1 : 0;
                node["buy_redirect_key"] = agentOrderKey;

				// cancel_renew is always written with both keys, so a reload restores both the
				// switch and the link.
				JObject jCanical = new JObject();
				jCanical.Add(new JProperty("cancel_switch", is_StopRenew ? 1 : 0));
				jCanical.Add(new JProperty("cancel_link", stopRenew_Url));

                node["cancel_renew"] = jCanical;
            }
        }

        /// <summary>
        /// Loads the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
		internal void Load(IProductionStoreNode node)
		{
            // Reads only these six fields, with empty string or 0 as defaults; the other fields
            // are left as they were.
            this.id = Convert.ToString(node.GetValue("Id", string.Empty));
            this.name = Convert.ToString(node.GetValue("Name", string.Empty));
			this.description = Convert.ToString(node.GetValue("Description", string.Empty));
			this.pictureUrl = Convert.ToString(node.GetValue("PictureUrl", string.Empty));
			this.learnMoreUrl = Convert.ToString(node.GetValue("LearnMoreUrl", string.Empty));
			this.isAppson = Convert.ToInt32(node.GetValue("IsAppSon", 0));
		}
		
        /// <summary>
        /// Saves to the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
			internal void Save(IProductionStoreNode node)
			{
				node.SetValue("Id", this.id);
				node.SetValue("Name", this.name);

				node.SetValue("Description", this.description);
				node.SetValue("PictureUrl", this.pictureUrl);

				// Goes through the LearnMoreUrl property, which returns the same learnMoreUrl
				// field.
				node.SetValue("LearnMoreUrl", this.LearnMoreUrl);
				node.SetValue("IsAppSon", this.isAppson);
			}

        /// <summary>
        /// Gets the get purchased count task.
        /// </summary>
        /// <returns></returns>
		internal AsyncTask GetPurchasedCountTask()
		{
			// The task is only created and wired up here; the caller has to start it.
			AppNumberOrPayTask task = new AppNumberOrPayTask(owner.LogonMemberId, owner.Id, id);
			// On success task_Completed copies NumberOfPay into numberOfBuy, which NumberOfBuy
			// then returns.
			task.Completed += new AsyncTaskCompletedEventHandler(task_Completed);

			return task;
		}
		
        /// <summary>
        /// Task_s the completed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="AsyncTaskCompletedEventArgs"/> instance containing the event data.</param>
        private void task_Completed(object sender, AsyncTaskCompletedEventArgs e)
        {
            // A failed or cancelled task leaves numberOfBuy at its previous value, 0 by default.
            if (e.Status == TaskCompletedStatus.Success)
            {
                AppNumberOrPayTask task = (AppNumberOrPayTask)e.Task;
                this.numberOfBuy = task.NumberOfPay;
            }
        }

		/// <summary>
		/// Asynchronously buys the specified desired license.
		/// </summary>
		/// <param name="option">The desired option.</param>
		/// <param name="currencyUnit">Target currency unit</param>
		/// <param name="number">The number buy.</param>
		/// <param name="way">The pay way.</param>
		/// <param name="userState">User state.</param>
		/// <returns>An <see cref="IAsyncTask"/> instance which contain the task progress.</returns>
        public IAsyncTask Buy(IInAppPurchaseOption option, string currencyUnit, int number, PayWay way, object userState)
        {
			// Uses MemberServices.CurrentMember rather than owner.LogonMemberId, and starts the
			// task before returning it, so the caller only tracks progress.
			BuyLicenseTask task = new BuyLicenseTask(MemberServices.CurrentMember, this, currencyUnit, option, number, way, userState);
			task.Start();

			return task;
		}
        /// <summary>
        /// Bundle purchase: passes the option and number arrays as given to BuyBundleTask, which
        /// starts at once like the single-option overload.
        /// </summary>
        public IAsyncTask Buy(IInAppPurchaseBundleOption[] options, string currencyUnit, int[] numbers, PayWay way, object userState)
        {
            BuyBundleTask task = new BuyBundleTask(MemberServices.CurrentMember, this, currencyUnit, options, numbers, way, userState);
            task.Start();

            return task;
        }

        /// <summary>
        /// Gets a boolean value indicating whether this in-app purchase was free.
        /// </summary>
        public bool IsFree
        {
            get { return this.isFree; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether this in-app purchase was built-in.
        /// </summary>
        public bool IsBuiltin
        {
            get { return this.isBuiltin; }
        }

        public int IsAppSon
		{
			get { return this.isAppson; }
		}
		
        public string[] MutexInAppPurchase
        {
            get { return mutexInAppPurchase; }
        }

        public string[] MutexProductions
        {
            get { return mutexProductions; }
        }

        public IProduction OwnerProduction
        {
            get { return owner; }
        }

        public IInAppPurchaseOptionCollection Options
        {
            get { return options; }
        }

        public IInAppPurchaseBundleCollection Bundles
        {
            get { return bundles; }
        }
		
        public string LearnMoreUrl
        {
            get { return learnMoreUrl; }
        }

        /// <summary>
        /// Get the number of <see cref="InAppPurchase"/>
        /// </summary>
        public int NumberOfBuy
        {
            get { return numberOfBuy; }
        }

        /// <summary>
        /// Get or set a string of <see cref="PriceType"/>
        /// </summary>
        public string PriceType
        {
            // An empty or null stored value reads as "A".
            get
            {
                if (string.IsNullOrEmpty(priceType))
                {
                    return "A";
                }
                return priceType;
            }

            set
            {
                // Compares against the effective value, case-insensitively. With nothing stored,
                // setting "a" equals "A" and nothing changes; setting "B" stores it.
                if (!string.Equals(this.PriceType, value, StringComparison.OrdinalIgnoreCase))
                {
                    priceType = value;
                    // A real change reloads the options with a refresh, but only if they were
                    // already loaded; unloaded options pick up the new type when they first load.
                    if (this.options.SyncState == SyncLoadState.Loaded)
                    {
                        options.Load(SyncLoadKind.Refresh, null);
                    }
                }
            }
        }

		public string TrialHint
		{
			get { return this.trialHint; }
		}

		public string TrialCompareUrl
		{
			get { return this.trialCompareUrl; }
		}

        public string PayRedirectUrl
        {
            get { return this.payRedirectUrl; }
        }

        public int SelectedOptionId
		{
			get { return selectedOptionId; }
			set { selectedOptionId = value; }
		}

		/// <summary>
		/// Only for inapp
		/// </summary>
		public bool TrialDisplay
		{
			get { return this.trial_display; }
		}
		
		public bool AuthDisplay
		{
			get { return this.auth_display; }
		}

        public bool IsBundle
        {
            get { return this.is_bundle; }
        }

		public string AgentOrderUrl
		{
			get
			{
				// Fetch order url
				if (!owner.IsCustomized || string.IsNullOrEmpty(agentOrderKey))
				{
					return null;
				}
				else
				{
					// Reads Customization.xml from the owner's install path on every call.
					string file = Path.Combine(owner.InstallPath, "Customization.xml");
					if (File.Exists(file))
					{
						try
						{
							XmlDocument xml = new XmlDocument();
							xml.Load(file);

							XmlNode languages = xml.SelectSingleNode("//Languages");

							if (languages != null)
							{
								// Uses the owner's language, or the global current language if
								// that is null, and matches it case-insensitively against each
								// Languages child's culture name.
								string lang = owner.Language;

								if (lang == null)
								{
									lang = ProductionManager.CurrentLanguage;
								}

								foreach (XmlNode node in languages.ChildNodes)
								{
									// Each child node must have a name attribute; if one lacks it,
									// the exception is caught below and the property gives an
									// empty string.
									string name = node.Attributes["name"].Value;
									if
										(
											string.Equals
												(
													CustomizedFileUtils.GetLanguageCultureName(name),
													lang,
													StringComparison.OrdinalIgnoreCase
												)
										)
									{
										// Looks up the URL element whose name attribute equals
										// agentOrderKey, then returns the decrypted text of its
										// first child.
										XmlNode key = node.SelectSingleNode(string.Format("//URL[@name='{0}']", agentOrderKey));
										if (key != null)
										{
											string value = key.FirstChild.InnerText;
											return CustomizedFileUtils.DecryptStr(value);
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Load or parse errors are logged and end in the empty-string result
							// below.
							Loger.Write(ex);
						}
					}

					// Empty string, not null, when the file is missing, no language matches or no
					// URL element is found.
					return string.Empty;
				}
			}
		}

		public string StopRenewUrl
		{
			get { return stopRenew_Url; }
		}
		public bool IsShowStopRenew
		{
			get { return is_StopRenew; }
		}
	}

    /// <summary>
    /// Represents the collection of <see cref="InAppPurchase"/>.
    /// </summary>
    internal class InAppPurchaseCollection : SyncCustomCollection<InAppPurchase, IInAppPurchase>, IInAppPurchaseCollection
    {
        /// <summary>
        /// Production whose Id selects the cache file and whose InAppPurchases list LoadLocal falls
        /// back to.
        /// </summary>
        private IProduction owner;
        private bool isLoadFormFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="InAppPurchaseCollection"/> class.
        /// </summary>
        /// <param name="owner">The owner of the current instance.</param>
        public InAppPurchaseCollection(IProduction owner)
        {
            this.owner = owner;
            this.languageSensitive = true;
        }

        /// <summary>
        /// Gets the <see cref="IInAppPurchase"/> at the specified index.
        /// </summary>
        /// <param name="index">The index of the in-app purchase.</param>
        /// <returns>The specified <see cref="IInAppPurchase"/> to get.</returns>
        public IInAppPurchase this[int index]
        {
            get
            {
                return this.list[index];
            }
        }

        /// <summary>
        /// Starts loading the in-app purchases from the local file and the service.
        /// </summary>
        /// <param name="loadkind"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            // Combines a local-file load and a service request in one task. The file task is added
            // first so cached entries appear, then the service result replaces them through
            // OnLoad.
            MultiAsyncTask task = new MultiAsyncTask(null, userState);
            AsyncTask atask = new AsyncTask(this.LoadFileWorker, null);
            task.Add(atask);

            AppInfoGetTask task1 = new AppInfoGetTask(this.owner.Id);
            task1.Completed += this.OnLoad;
            task.Add(task1);
            
            // Queued on the WasRequestTask scheduler instead of being started here.
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public void LoadFormLocalFile()
        {
            LoadFromFile();
        }

        /// <summary>
        /// Always reports success; LoadFromFile logs its own errors and its return value is
        /// ignored.
        /// </summary>
        private bool LoadFileWorker(AsyncTask task, object userState)
        {
            LoadFromFile();
            return true;
        }

        /// <summary>
        /// Loads the local.
        /// </summary>
        /// <param name="items">The list of items.</param>
        public void LoadLocal(List<IInAppPurchase> items)
        {
            try
            {
                lock (this.SyncRoot)
                {
                    string file = Config.GetPurchaseStorePath(this.owner.Id);
                    if (File.Exists(file))
                    {
                        JArray array = (JArray)JsonFileUtils.Load(file, System.Text.Encoding.UTF8);

                        if (array != null)
                        {
                            foreach (JObject node in array)
                            {
                                InAppPurchase iap = new InAppPurchase(this.owner);
                                iap.Load(node);
                                items.Add(iap);
                            }
                        }
                    }
                    else
                    {
                        // With no cache file and an empty owner list, fetches the app info
                        // synchronously. OnLoad then loads the owner and writes the cache before
                        // the copy below.
                        if (owner.InAppPurchases.Count < 1)
                        {
                            AppInfoGetTask task = new AppInfoGetTask(owner.Id);
                            task.Completed += OnLoad;
                            task.Start(true);
                            task.WaitDone();
                        }

                        foreach (IInAppPurchase iap in this.owner.InAppPurchases)
                        {
                            items.Add(iap);
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Ons the load.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> instance containing the event data.</param>
        private void OnLoad(object sender, AsyncTaskCompletedEventArgs e)
        {
            // On success the result goes to the owner first, then the current items are written to
            // the cache file.
            if (e.Status == TaskCompletedStatus.Success)
            {
                AppInfoGetTask task = (AppInfoGetTask)e.Task;
                JObject result = task.ResultObject;

                this.owner.Load(result);
                this.SaveToFile();
            }

            // Called whatever the status, so the base collection finishes its load step on failure
            // too.
            base.BaseOnLoad(sender, e);
        }

        /// <summary>
        /// Replaces all items with the given nodes, each of which must be a JObject, then marks the
        /// collection loaded and increments syncVersion.
        /// </summary>
        internal void Load(JToken nodes)
        {
            this.Clear();

            // LOAD IN-APP PURCHASE
            foreach (JObject node in nodes)
            {
                InAppPurchase item = new InAppPurchase(this.owner);
                item.Load(node);
                Add(item);
            }

            syncState = SyncLoadState.Loaded;
            syncVersion ++;
        }

        /// <summary>
        /// Loads the list of item from file.
        /// </summary>
        private bool LoadFromFile()
        {
            try
            {
                lock (this.SyncRoot)
                {
                    // Indexes existing items by Id so entries found again in the file reuse the
                    // same instances, which keeps references held elsewhere valid.
                    Dictionary<string, InAppPurchase> dictionary = new Dictionary<string, InAppPurchase>();
                    foreach (InAppPurchase item in this)
                    {
                        // Two items with the same Id make Add throw before Clear runs; the error
                        // is logged and the collection stays unchanged.
                        dictionary.Add(item.Id, item);
                    }

                    // After this point a missing file leaves the collection empty. An error part
                    // way through leaves only the entries added so far.
                    this.Clear();
                    string file = Config.GetPurchaseStorePath(this.owner.Id);
                    if (File.Exists(file))
                    {
                        JArray array = (JArray)JsonFileUtils.Load(file, System.Text.Encoding.UTF8);

                        if (array != null)
                        {
                            foreach (JObject node in array)
                            {
                                String id = node.Value<string>("function_id");

                                InAppPurchase iap;
                                // A node without function_id passes a null key here, which throws;
                                // the error is logged and parsing stops at that node.
                                if (!dictionary.TryGetValue(id, out iap))
                                {
                                    iap = new InAppPurchase(this.owner);                                    
                                }

                                iap.Load(node);
                                Add(iap);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Load Purchase Error:", ex);
            }

            // Gives false on every path, including success.
            return false;
        }

        /// <summary>
        /// Saves the item list to file.
        /// </summary>
        private bool SaveToFile()
        {
            bool result = true;
            try
            {
                lock (this.SyncRoot)
                {
                    string file = Config.GetPurchaseStorePath(this.owner.Id);
                    FileInfo fi = new FileInfo(file);
                    // Creates the cache folder first so the write does not fail on a first run.
                    if (!fi.Directory.Exists)
                    {
                        fi.Directory.Create();
                    }

                    JArray array = new JArray();
                    foreach (InAppPurchase iap in this)
                    {
                        JObject node = new JObject();
                        iap.Save(node);
                        array.Add(node);
                    }

                    // Writes every current item as a JSON array through InAppPurchase.Save,
                    // without encryption, replacing the previous cache.
                    JsonFileUtils.Save(array, file, System.Text.Encoding.UTF8, FileEncryptAlgorithm.None);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Save InAppPurchaseCollection Purchase Error", ex);
                // Failures are logged and reported as false; the collection itself is not changed.
                result = false;
            }

            return result;
        }

        public void DeleteFile()
        {
            string file = Config.GetPurchaseStorePath(this.owner.Id);
            FileUtils.SafeDeleteFile(file);
        }

        /// <summary>
        /// Gets an in-app purchase by the specific id.
        /// </summary>
        /// <param name="id">Id of the in-app purchase to get.</param>
        /// <returns>Return the in-app purchase object with the specific id.</returns>
        public IInAppPurchase Get(string id)
        {
            //whether the in-app purchase is exist in list
            IInAppPurchase iap = this.Find(id);

            // Find-or-create: an unknown id gets a new entry with an empty name, added to this
            // collection, so later calls return the same object.
            if (iap == null)
            {
                //create a iap
                iap = new InAppPurchase(this.owner, id, string.Empty);
                //and add  to this list
                this.Add(iap);
            }

            //return this iap
            return iap;
        }

        /// <summary>
        /// Gets the InAppPurchase according the Id.
        /// </summary>
        /// <param name="id">Productin ID.</param>
        /// <returns>An instance of InAppPurhcase.</returns>
        public new InAppPurchase Find(string id)
        {
            foreach (InAppPurchase iap in this)
            {
                // Id match is case-insensitive under the current culture, and the first match
                // wins.
                if (string.Equals(iap.Id, id, StringComparison.CurrentCultureIgnoreCase))
                {
                    return iap;
                }
            }

            return null;
        }

        /// <summary>
        /// The interface's Find goes to the concrete Find above, which hides the base Find.
        /// </summary>
        IInAppPurchase IInAppPurchaseCollection.Find(string id)
        {
            return this.Find(id);
        }
    }
}
