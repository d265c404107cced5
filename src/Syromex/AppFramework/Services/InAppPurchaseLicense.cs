/*
 * Represents in-app purchase licenses and the collection that holds them, reading and writing each
 * license's state as a JSON object and counting uses of count- and device-limited licenses. A
 * license is filled by Load from server or file JSON and written back by Save with the same keys.
 * Check re-evaluates expiry and limits, and Update(deviceId) counts a use, queues it with the
 * license use manager and asks its owning collection to save. The collection fills itself from a
 * local file and from a server authorization request, reusing existing license objects by function
 * id so that references held elsewhere see refreshed values, then saves or deletes the file. The
 * file path comes from the production id or, for a member-level collection, the member id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// There is license for a certain InAppPurchase item.
    /// </summary>
    class InAppPurchaseLicense : MarshalByRefLifetimeObject, IInAppPurchaseLicense
    {
        /// <summary>
        /// Owning production; null for licenses in member-level collections, which makes
        /// RedoPending and the member copy in Update do nothing.
        /// </summary>
        private IProduction production = null;
        private Member member = null;
        /// <summary>
        /// Collection that persists this license; Update calls RequestSave on it after a counted
        /// use.
        /// </summary>
        private ILicenseStoreable storeable = null;
        private string pid;
        private NamespaceIdInfo baseInfo;
        private LicenseType licenseType;
        /// <summary>
        /// Expiry in online-clock time; throughout the file both DateTime.MinValue and
        /// DateTime.MaxValue mean the license has no expiry.
        /// </summary>
        private DateTime expireDate;
        /// <summary>
        /// Expiry converted to the local clock, compared against DateTime.Now by Check when online
        /// time is not running.
        /// </summary>
        private DateTime expireDateLocal;
        /// <summary>
        /// Local time written by Save, read back by Load for its three-day comparison when offline.
        /// </summary>
        private DateTime localDate;
        /// <summary>
        /// For Number and Devices this is the limit; for an expiring Period license it holds the
        /// remaining days.
        /// </summary>
        private Int32 usableNumber;
        private Int32 usedNumber;
        /// <summary>
        /// Int32.MinValue during Load marks that the node had no remaining_day value.
        /// </summary>
        private Int32 remaingDays;
        private Boolean autoRenew;
        private AuthorizationStatus authStatus;
        /// <summary>
        /// Keys are device ids; values are the time AddUsedNumber counted the device, or MinValue
        /// when read from JSON, since only keys are saved.
        /// </summary>
        private Dictionary<String, DateTime> usedDevices;
        private string licenseTypeName;
        private bool auth_display;
        private bool is_bundle;
        private long lCheckTm;

        /// <summary>
        /// Constructor used by InAppPurchaseLicenseCollection.
        /// </summary>
        private InAppPurchaseLicense()
        {
            remaingDays = 0;
            // Both objects exist from construction so Load and Save can write into them without
            // null checks.
            usedDevices = new Dictionary<string, DateTime>();
            baseInfo = new NamespaceIdInfo();
        }

        /// <summary>
        /// Constructor used by InAppPurchaseLicenseCollection.
        /// </summary>
        /// <param name="production"></param>
        public InAppPurchaseLicense(IProduction production, ILicenseStoreable storeable, Member member)
            : this()
        {
            this.production = production;
            this.member = member;
            this.storeable = storeable;
        }

        /// <summary>
        /// Fills the fields from one JSON object and returns false when an expiring record's saved
        /// local time is too far ahead of the clock. The same instance may be loaded repeatedly,
        /// because the collection reuses objects by function id.
        /// </summary>
        internal bool Load(JObject node)
        {
            this.pid = node.Value<String>("app_id");

            this.baseInfo.Id = node.Value<String>("function_id");
            this.baseInfo.Name = node.Value<String>("function_name");
            this.baseInfo.Description = node.Value<String>("function_desc");
            this.baseInfo.PictureUrl = node.Value<String>("function_icon");

            // license_type must be present: a missing key gives null and ToLower then throws.
            string strLicenseType = node.Value<String>("license_type").ToLower();
            // The _lifetime and _expire suffixes give the same type, so "times_expire" and
            // "times_lifetime" both become Number; whether the license expires is carried only by
            // expire_date, and Save rebuilds the suffix from it.
            switch (strLicenseType)
            {
                case "devices_lifetime":
                    licenseType = LicenseType.Devices;
                    break;
                case "pcnumbers_lifetime":
                    licenseType = LicenseType.Computer;
                    break;
                case "devices_expire":
                    licenseType = LicenseType.Devices;
                    break;
                case "pcnumbers_expire":
                    licenseType = LicenseType.Computer;
                    break;
                case "times_lifetime":
                    licenseType = LicenseType.Number;
                    break;
                case "times_expire":
                    licenseType = LicenseType.Number;
                    break;
                case "expire":
                    licenseType = LicenseType.Period;
                    break;
                case "unlimit":
                    licenseType = LicenseType.Unlimit;
                    break;
                default:
                    licenseType = LicenseType.Unknown;
                    break;
            }
            remaingDays = Int32.MinValue;
            // DateTime.MaxValue is passed as the default, matching the no-expiry value used
            // everywhere else.
            expireDate = DateTimeUtils.DateTimeFromString(node.Value<String>("expire_date"), DateTime.MaxValue);
            expireDateLocal = DateTimeUtils.DateTimeFromString(node.Value<String>("expire_date_local"), DateTime.MaxValue);
            JToken jt = node["remaining_day"];
            if (jt != null)
            {
                remaingDays = jt.Value<int>();
            }
            // Only Number and Devices read counters from the node; Computer, Unlimit and Unknown
            // keep whatever the object already held, which is zero for a new one.
            switch (licenseType)
            {
                case LicenseType.Number:
                    usableNumber = node.Value<Int32>("usable_times");
                    usedNumber = node.Value<Int32>("used_times");
                    break;

                case LicenseType.Devices:
                    usableNumber = node.Value<Int32>("usable_devices");
                    usedNumber = node.Value<Int32>("used_devices");
                    break;

                case LicenseType.Period:
                    // Expiring Period licenses turn remaining days into the usable count. Example:
                    // no remaining_day and expiry 2.3 days after online now gives Ceiling 3, so
                    // usableNumber 3 and usedNumber 0; a past expiry clamps to 0.
                    if (expireDate != DateTime.MaxValue && expireDate != DateTime.MinValue)
                    {
                        if (remaingDays == Int32.MinValue)
                        {
                            remaingDays = Math.Max(0, (Int32)Math.Ceiling((expireDate - OnlineDateTime.Now).TotalDays));
                        }
                        usableNumber = remaingDays;
                        usedNumber = 0;
                    }
                    break;
            }
            autoRenew = (node.Value<Int32>("auto_renew") != 0);
            authStatus = AuthorizationStatusHelper.AuthFromStr(node.Value<String>("status"));
            JToken jt2 = node["used_devices_list"];
            // Cleared because reused objects are reloaded; a duplicate id in the list makes
            // Dictionary.Add throw ArgumentException.
            usedDevices.Clear();
            if (jt2 != null)
            {
                foreach (string device in jt2.ToObject<string[]>())
                {
                    usedDevices.Add(device, DateTime.MinValue);
                }
            }

            // Offline and with a real expiry, the record is rejected when the saved local_date is
            // at least three days later than DateTime.Now. The method then returns before
            // licenseTypeName, auth_display and is_bundle are read, though the fields above are
            // already replaced.
            if (!OnlineDateTime.IsRunning && expireDate != DateTime.MaxValue && expireDate != DateTime.MinValue)
            {
                localDate = DateTimeUtils.DateTimeFromString(node.Value<String>("local_date"), DateTime.MinValue);
                if (localDate != DateTime.MinValue && (localDate - DateTime.Now).TotalDays >= 3)
                {
                    return false;
                }
            }

            // May be null here; the collection can later overwrite it from the member order list.
            licenseTypeName = node.Value<String>("licenseTypeName");
            // Only the value 1 counts as true.
            auth_display = node.Value<int>("auth_display") == 1 ? true : false;
            is_bundle = node.Value<int>("is_bundle") == 1 ? true : false;

            return true;
        }

        /// <summary>
        /// Re-applies the license manager's pending use records for this license and production, so
        /// counts just loaded from the server include uses queued here. The pending list is
        /// iterated under its SyncRoot lock, and each match goes through AddUsedNumber and its
        /// limits.
        /// </summary>
        internal void RedoPending()
        {
            if (production != null)
            {
                lock (ProductionManager.Instance.LicenseManager.PendingRecords.SyncRoot)
                {
                    foreach (LicenseUseRecord record in ProductionManager.Instance.LicenseManager.PendingRecords)
                    {
                        if (record.IAPId == this.IAPInfo.Id && record.AppId == production.Id)
                        {
                            AddUsedNumber(record.UsedDeviceId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the fields under the keys Load reads, so a saved node loads back into the same
        /// type, counters and dates.
        /// </summary>
        internal void Save(JObject node)
        {
            node["app_id"] = this.pid;
            node["function_id"] = this.baseInfo.Id;
            node["function_name"] = this.baseInfo.Name;
            node["function_desc"] = this.baseInfo.Description;
            node["function_icon"] = this.baseInfo.PictureUrl;

            // True when there is a real expiry; it picks the _expire or _lifetime suffix, e.g.
            // Number with an expiry becomes "times_expire".
            bool an = (expireDate != DateTime.MaxValue && expireDate != DateTime.MinValue);
            // Unknown leaves the empty string, which Load maps back to Unknown.
            String strLicenseType = String.Empty;
            switch (this.licenseType)
            {
                case LicenseType.Devices:
                    strLicenseType = "devices";
                    break;
                case LicenseType.Number:
                    strLicenseType = "times";
                    break;
                case LicenseType.Computer:
                    strLicenseType = "pcnumbers";
                    break;
                case LicenseType.Period:
                    strLicenseType = "expire";
                    break;
                case LicenseType.Unlimit:
                    strLicenseType = "unlimit";
                    break;
            }
            switch (licenseType)
            {
                case LicenseType.Number:
                case LicenseType.Devices:
                case LicenseType.Computer:
                    {
                        if (an)
                        {
                            strLicenseType += "_expire";
                        }
                        else
                        {
                            strLicenseType += "_lifetime";
                        }
                        break;
                    }
            }
            node["license_type"] = strLicenseType;
            // Dates are written only for expiring licenses; without them Load uses MaxValue, so
            // the license stays non-expiring.
            if (expireDate != DateTime.MaxValue && expireDate != DateTime.MinValue)
            {
                node["expire_date"] = DateTimeUtils.ToWasString(expireDate);
                if (OnlineDateTime.IsRunning)
                {
                    // Online, the local expiry is recomputed as local now plus the online minutes
                    // left. Example: 90 minutes left by the online clock gives local now plus 90
                    // minutes, which Check uses later when offline.
                    node["expire_date_local"] = DateTimeUtils.ToWasString(DateTime.Now.AddMinutes((expireDate - OnlineDateTime.Now).TotalMinutes));
                }
                else
                {
                    node["expire_date_local"] = DateTimeUtils.ToWasString(expireDateLocal);
                }

                // local_date never moves backwards: it stores the later of the loaded localDate
                // and the current local time.
                node["local_date"] = localDate > DateTime.Now ? DateTimeUtils.ToWasString(localDate) : DateTimeUtils.ToWasString(DateTime.Now);
            }
            // Always written, so Load's Period branch uses this value instead of recomputing from
            // the expiry.
            node["remaining_day"] = remaingDays;
            switch (licenseType)
            {
                case LicenseType.Number:
                    node["usable_times"] = usableNumber;
                    node["used_times"] = usedNumber;
                    break;

                case LicenseType.Devices:
                    node["usable_devices"] = usableNumber;
                    node["used_devices"] = usedNumber;
                    break;
            }
            node["auto_renew"] = autoRenew ? 1 : 0;
            node["status"] = this.authStatus.ToWasString();

            // Only the device ids are written, and the key is left out when no devices are
            // recorded.
            if (usedDevices != null && usedDevices.Count > 0)
            {
                JArray ja = new JArray();
                node.Add("used_devices_list", ja);
                foreach (KeyValuePair<string,DateTime> kvp in usedDevices)
                {
                    ja.Add(kvp.Key);
                }
            }

            if (!string.IsNullOrEmpty(licenseTypeName))
            {
                node["licenseTypeName"] = this.licenseTypeName;
            }

            node["auth_display"] = auth_display ? 1 : 0;
            node["is_bundle"] = is_bundle ? 1 : 0;
        }

        /// <summary>
        /// Counts one use against a Number or Devices license and returns whether it was counted;
        /// every other type returns false and changes nothing. Number: usable 5 and used 4 gives
        /// used 5, status ExceedTimes and true, and the next call returns false. Devices: each
        /// distinct id is counted once, a known id returns false, and a null or empty id throws
        /// only while capacity remains.
        /// </summary>
        private bool AddUsedNumber(string deviceId)
        {
            bool added = false;

            // here we use a lazy method to update used number
            switch (this.licenseType)
            {
                case LicenseType.Number:
                    {
                        if (this.usableNumber > 0 && this.usableNumber > this.usedNumber)
                        {
                            ++this.usedNumber;
                            if (this.usedNumber >= this.usableNumber)
                            {
                                this.authStatus = AuthorizationStatus.ExceedTimes;
                            }
                            added = true;
                        }
                        break;
                    }
                case LicenseType.Devices:
                    {
                        if (this.usableNumber > 0 && this.usableNumber > this.usedNumber)
                        {
                            if (string.IsNullOrEmpty(deviceId))
                            {
                                throw new ArgumentNullException("deviceId");
                            }
                            if (!this.usedDevices.ContainsKey(deviceId))
                            {
                                ++this.usedNumber;
                                this.usedDevices.Add(deviceId, OnlineDateTime.UtcNow);
                                if (this.usedNumber >= this.usableNumber)
                                {
                                    this.authStatus = AuthorizationStatus.ExceedDevices;
                                }
                                added = true;
                            }
                        }
                        break;
                    }
            }

            return added;
        }

        /// <summary>
        /// Bundle licenses and uses AddUsedNumber does not count change nothing and get a
        /// DummyAsyncTask built with false. Otherwise the order is: copy state into the current
        /// member's license with the same id, queue the use with the license manager, start its
        /// commit, fire the member's license-changed event, request a save, and return the commit
        /// task.
        /// </summary>
        public IAsyncTask Update(String deviceId, Object userState)
        {
            if (!IsBundle && AddUsedNumber(deviceId))
            {
                if (this.production != null)
                {
                    // Keeps the member-level license view in step with this production's license
                    // after the count changed.
                    InAppPurchaseLicense destLicense = (MemberServices.CurrentMember.Licenses.Find(this.IAPInfo.Id) as InAppPurchaseLicense);
                    if (destLicense != null)
                    {
                        destLicense.Update(this);
                    }
                }
                ProductionManager.Instance.LicenseManager.Add(this, deviceId);
                IAsyncTask task = ProductionManager.Instance.LicenseManager.Commit(userState);
                MemberServices.CurrentMember.FireLicenseChanged(EventArgs.Empty);
                if (storeable != null)
                {
                    storeable.RequestSave(this);
                }
                return task;
            }
            else
            {
                return new DummyAsyncTask(false, userState);
            }
        }

        /// <summary>
        /// Copies type, expiry, counters, remaining days, auto-renew, status and used devices from
        /// the source; a call with itself does nothing. The device dictionary is copied into a new
        /// one so the two licenses don't share it. expireDateLocal, ids, names and flags are not
        /// copied.
        /// </summary>
        public void Update(InAppPurchaseLicense srcLicense)
        {
            if (srcLicense != this)
            {
                this.licenseType = srcLicense.licenseType;
                this.expireDate = srcLicense.expireDate;
                this.usableNumber = srcLicense.usableNumber;
                this.usedNumber = srcLicense.usedNumber;
                this.remaingDays = srcLicense.remaingDays;
                this.autoRenew = srcLicense.autoRenew;
                this.authStatus = srcLicense.authStatus;
                this.usedDevices = new Dictionary<string, DateTime>(srcLicense.usedDevices);
            }
        }

        /// <summary>
        /// Returns the status for a device and may store a changed status. Expiry is checked first
        /// against the online or local clock; zero time left counts as expired. For Devices, a
        /// device already counted gets OK even while the stored status stays ExceedDevices: usable
        /// 2, used 2, status OK, a new device stores and returns ExceedDevices, while a listed
        /// device returns OK. Number moves OK to ExceedTimes when no uses remain. Afterwards any
        /// pending use records are committed with no user state.
        /// </summary>
        public AuthorizationStatus Check(string deviceId)
        {
            if (expireDate != DateTime.MinValue && expireDate != DateTime.MaxValue)
            {
                if (OnlineDateTime.IsRunning)
                {
                    if (expireDate - OnlineDateTime.Now <= TimeSpan.FromSeconds(0))
                    {
                        this.authStatus = AuthorizationStatus.Expired;
                    }
                }
                else
                {
                    if (expireDateLocal <= DateTime.Now)
                    {
                        this.authStatus = AuthorizationStatus.Expired;
                    }
                }
            }
            AuthorizationStatus retStatus = authStatus;
            if (this.authStatus != AuthorizationStatus.Expired)
            {
                switch (this.licenseType)
                {
                    case LicenseType.Devices:
                        if ((this.authStatus == AuthorizationStatus.ExceedDevices && RemainingNumber > 0) || (!string.IsNullOrEmpty(deviceId) && this.usedDevices.ContainsKey(deviceId)))
                        {
                            retStatus = AuthorizationStatus.OK;
                        }
                        else
                        {
                            if (this.authStatus == AuthorizationStatus.OK && RemainingNumber == 0)
                            {
                                authStatus = AuthorizationStatus.ExceedDevices;
                                retStatus = authStatus;
                            }
                        }
                        break;

                    case LicenseType.Number:
                        {
                            if (this.authStatus == AuthorizationStatus.OK && RemainingNumber <= 0)
                            {
                                authStatus = AuthorizationStatus.ExceedTimes;
                                retStatus = authStatus;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            InAppPurchaseLicenseUseManager licenseUseMgr = ProductionManager.Instance.LicenseManager;
            if (licenseUseMgr.HasPendingRecords)
            {
                licenseUseMgr.Commit(null);
            }

            if (this.production != null)
            {
                long epoch = DateTimeUtils.ToEpoch(OnlineDateTime.UtcNow);
                if (epoch != lCheckTm)
                {
                    lCheckTm = epoch;
                }
            }

            return retStatus;
        }


        #region IInAppPurchaseLicense Members

        public IProduction Owner
        {
            get { return this.production; }
        }

        public INamespaceIdInfo IAPInfo
        {
            get { return this.baseInfo; }
        }

        /// <summary>
        /// Example: a function id "a.b" gives "a" through GetFileNameWithoutExtension, and the
        /// result is kept in pid for later calls.
        /// </summary>
        public String ProductionId
        {
            get
            {
                if (string.IsNullOrEmpty(pid)) //兼容旧版本XML中没有appid
                {
                    pid = System.IO.Path.GetFileNameWithoutExtension(baseInfo.Id);
                }
                return pid;
            }
        }

        /// <summary>
        /// Returns the device ids only, without the times they were counted.
        /// </summary>
        public string[] UsedDevices
        {
            get
            {
                return CollectionHelper.ToArray<string>(this.usedDevices.Keys);
            }
        }

        public LicenseType LicenseType
        {
            get 
            {
                return this.licenseType;
            }
        }

        public DateTime ExpireDate
        {
            get
            {
                return this.expireDate;
            }
        }

        public int UsableNumber
        {
            get
            {
                return this.usableNumber;
            }
        }

        /// <summary>
        /// Expiring licenses recompute from the online clock on each call with Ceiling, so 0.2 days
        /// left gives 1; others return the stored value, with the Int32.MinValue marker and any
        /// negative value clamped to 0.
        /// </summary>
        public int RemainingDays
        {
            get
            {
                int retDays = remaingDays;
                if (expireDate != DateTime.MinValue && expireDate != DateTime.MaxValue)
                {
                    retDays = Math.Max(0, (Int32)Math.Ceiling((expireDate - OnlineDateTime.Now).TotalDays));
                }
                if (retDays < 0)
                    retDays = 0;
                return retDays;
            }
        }

        public int UsedNumber
        {
            get
            {
                return this.usedNumber;
            }
        }

        /// <summary>
        /// Clamped at zero: usable 3 and used 5 gives 0, which Check relies on when comparing with
        /// 0.
        /// </summary>
        public int RemainingNumber
        {
            get
            {
                int remainingNumber = this.usableNumber - usedNumber;
                if (remainingNumber < 0)
                {
                    remainingNumber = 0;
                }
                return remainingNumber;
            }
        }

        public bool AutoRenew
        {
            get
            {
                return this.autoRenew;
            }
        }

        public AuthorizationStatus AuthStatus
        {
            get
            {
                return authStatus;
            }
        }

        /// <summary>
        /// Set by the collection from the member order list; Save writes it only when non-empty.
        /// </summary>
        public string LicenseTypeName
        {
            get
            {
                return licenseTypeName;
            }
            set
            {
                licenseTypeName = value;
            }
        }

        public bool AuthDisplay
        {
            get
            {
                return auth_display;
            }
        }

        public bool IsBundle
        {
            get
            {
                return is_bundle;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the licenses of one production or, when built with a member, of that member, and acts
    /// as the store that saves, reloads and removes its own items. Only one of production and
    /// member is set by a constructor, and member may be filled later in OnLoad.
    /// </summary>
    class InAppPurchaseLicenseCollection : SyncCustomCollection<InAppPurchaseLicense, IInAppPurchaseLicense>, IInAppPurchaseLicenseCollection, ILicenseStoreable
    {
        private IProduction production = null;
        private Member member = null;

        public InAppPurchaseLicenseCollection(IProduction production)
        {
            this.production = production;
            this.autoClear = false;
            this.languageSensitive = true;
        }

        public InAppPurchaseLicenseCollection(Member member)
        {
            this.member = member;
            this.autoClear = false;
            this.languageSensitive = true;
        }

        /// <summary>
        /// Hides the base indexer to return the interface type.
        /// </summary>
        public new IInAppPurchaseLicense this[int index]
        {
            get
            {
                return this.list[index];
            }
        }

        /// <summary>
        /// Builds one MultiAsyncTask run by the single-task scheduler: a local file read plus a
        /// server authorization request whose OnLoad rebuilds the collection. For a production it
        /// also loads the production's in-app purchase list and fires the member's license-changed
        /// event when all tasks complete.
        /// </summary>
        protected override IAsyncTask DoLoad(SyncLoadKind loadkind, Object userState)
        {
            if (production != null)
            {
                MultiAsyncTask tasks = new MultiAsyncTask(null, userState);

                tasks.Completed += new AsyncTaskCompletedEventHandler(tasks_Completed);

                AsyncTask loadLocalTask = new AsyncTask(LoadFileWorker, null);
                tasks.Add(loadLocalTask);

                IAsyncTask iapTask = production.InAppPurchases.Load(SyncLoadKind.Load, null);
                tasks.Add(iapTask);

                AuthGetTask task = new AuthGetTask(MemberServices.CurrentMember, this.production.Id);
                task.Completed += new AsyncTaskCompletedEventHandler(OnLoad);
                tasks.Add(task);

                WasRequestTask.SingleTaskScheduler.Add(tasks);
                return tasks;
            }
            else
            {
                MultiAsyncTask tasks = new MultiAsyncTask(null, userState);

                AsyncTask loadLocalTask = new AsyncTask(LoadFileWorker, null);
                tasks.Add(loadLocalTask);

                // A member-level request asks for the member's licenses on the Windows platform.
                AuthGetTask task = new AuthGetTask(member, ProductionPlatform.Windows);
                task.Completed += new AsyncTaskCompletedEventHandler(OnLoad);
                tasks.Add(task);

                WasRequestTask.SingleTaskScheduler.Add(tasks);
                return tasks;
            }
        }

        /// <summary>
        /// Fires only when the completed event's user state is a Member.
        /// </summary>
        private void tasks_Completed(object sender, AsyncTaskCompletedEventArgs e)
        {
            Member member = (e.UserState as Member);
            if (member != null)
            {
                member.FireLicenseChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Adapts LoadFromFile to the AsyncTask worker signature and reports true whatever the load
        /// returned.
        /// </summary>
        private bool LoadFileWorker(AsyncTask task, object userState)
        {
            LoadFromFile();
            return true;
        }

        /// <summary>
        /// Reads the license file into the caller's list without touching this collection. If any
        /// record fails Load, the whole list is cleared, including items passed in, and the method
        /// returns.
        /// </summary>
        public void LoadLocal(List<InAppPurchaseLicense> items)
        {
            string strTarget = null;
            if (production != null)
            {
                strTarget = production.Id;
            }
            else if (member != null)
            {
                strTarget = member.Id;
            }

            if (!string.IsNullOrEmpty(strTarget))
            {
                try
                {
                    lock (SyncRoot)
                    {
                        string filepath = Config.GetLicenseStorePath(strTarget);
                        if (File.Exists(filepath))
                        {
                            JArray children = JsonFileUtils.Load(filepath, Encoding.UTF8) as JArray;
                            if (children != null)
                            {
                                foreach (JObject child in children)
                                {
                                    InAppPurchaseLicense iapLicense = new InAppPurchaseLicense(production, this, member);
                                    if (!iapLicense.Load(child))
                                    {
                                        items.Clear();
                                        return;
                                    }
                                    items.Add(iapLicense);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// On success, rebuilds the collection from the server payload, reusing the old object for
        /// each function id (the first one found if ids repeat) and re-applying pending uses to
        /// each. Load's result is not checked here. With licenses present it fetches the member
        /// order list and waits for it, so type names are set before saving; with none it deletes
        /// the file. BaseOnLoad runs whether or not the request succeeded.
        /// </summary>
        private void OnLoad(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                Dictionary<String, InAppPurchaseLicense> oldShareds = new Dictionary<String, InAppPurchaseLicense>();
                foreach (InAppPurchaseLicense iapLicense in this)
                {
                    if(!oldShareds.ContainsKey(iapLicense.IAPInfo.Id))
                    {
                        oldShareds.Add(iapLicense.IAPInfo.Id, iapLicense);
                    }
                }
                this.Clear();

                JObject payload = (e.Task as AuthGetTask).ResultObject;
                // Each property value of the payload is one license object; values that are not
                // objects are skipped.
                if (payload.HasValues)
                {
                    foreach (JProperty child1 in payload.Properties())
                    {
                        JObject child2 = child1.Value as JObject;
                        if (child2 != null)
                        {
                            String id = child2.Value<String>("function_id");

                            InAppPurchaseLicense license;
                            if(!oldShareds.TryGetValue(id, out license))
                            {
                                license = new InAppPurchaseLicense(this.production, this, member);
                            }
                            license.Load(child2);
                            license.RedoPending();

                            Add(license);
                        }
                    }
                }
                if (this.Count > 0)
                {
                    // The current member is stored in the field and is used for later licenses and
                    // file paths.
                    if (member == null)
                        member = MemberServices.CurrentMember;
                    if (member != null)
                    {
                        MemberOrderListTask memberOrderTask = new MemberOrderListTask(member.MemberId);
                        memberOrderTask.Completed += MemberOrderListLoadCompleted;
                        memberOrderTask.Start();
                        memberOrderTask.WaitDone();

                    }

                    SaveToFile();
                }
                else
                {
                    DeleteFile();
                }
            }
            BaseOnLoad(sender, e);
        }

        /// <summary>
        /// Sets LicenseTypeName on the license matching each function id, using only the first
        /// entry per id; a missing auth_license_name sets null.
        /// </summary>
        private void MemberOrderListLoadCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                List<string> idList = new List<string>();

                JObject payload = e.Result as JObject;
                if (payload != null && payload.HasValues)
                {
                    foreach (JProperty child1 in payload.Properties())
                    {
                        JObject child2 = child1.Value as JObject;
                        if (child2 != null)
                        {
                            String id = child2.Value<String>("function_id");

                            if (!idList.Contains(id))
                            {
                                idList.Add(id);
                                IInAppPurchaseLicense license = Find(id);
                                if (license != null)
                                {
                                    license.LicenseTypeName = child2.Value<String>("auth_license_name");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search returning the first license with that id, or null; it takes no lock
        /// itself.
        /// </summary>
        public IInAppPurchaseLicense Find(String id)
        {
            foreach (IInAppPurchaseLicense iapLicense in this)
            {
                if (iapLicense.IAPInfo.Id == id)
                {
                    return iapLicense;
                }
            }
            return null;
        }

        /// <summary>
        /// Under the collection lock, returns the existing license or adds a new unloaded one; no
        /// field is set from the id.
        /// </summary>
        public IInAppPurchaseLicense Get(String id)
        {
            lock (SyncRoot)
            {
                IInAppPurchaseLicense result = this.Find(id);
                if (result == null)
                {
                    result = new InAppPurchaseLicense(this.production, this, member);
                    this.Add(result);
                }
                return result;
            }
        }


        /// <summary>
        /// Replaces the contents with the file's records, reusing old objects by id. Returns true
        /// only when the file exists and every record loads; a rejected record clears the
        /// collection and returns false. A missing file leaves the collection empty and returns
        /// false; exceptions are logged and give false.
        /// </summary>
        private bool LoadFromFile()
        {
            string strTarget = null;
            if (production != null)
            {
                strTarget = production.Id;
            }
            else if (member != null)
            {
                strTarget = member.Id;
            }

            if (!string.IsNullOrEmpty(strTarget))
            {
                try
                {
                    lock (SyncRoot)
                    {
                        Dictionary<String, InAppPurchaseLicense> oldLicenses = new Dictionary<String, InAppPurchaseLicense>();
                        foreach (var iapLicense in this)
                        {
                            if (!oldLicenses.ContainsKey(iapLicense.IAPInfo.Id))
                            {
                                oldLicenses.Add(iapLicense.IAPInfo.Id, iapLicense);
                            }
                        }
                        this.Clear();

                        string filepath = Config.GetLicenseStorePath(strTarget);
                        if (File.Exists(filepath))
                        {
                            JArray children = JsonFileUtils.Load(filepath, Encoding.UTF8) as JArray;
                            if (children != null)
                            {
                                foreach (JObject child in children)
                                {
                                    String id = child.Value<String>("function_id");

                                    InAppPurchaseLicense license;
                                    if(!oldLicenses.TryGetValue(id, out license))
                                    {
                                        license = new InAppPurchaseLicense(production, this, member);
                                    }
                                    if (!license.Load(child))
                                    {
                                        this.Clear();
                                        return false;
                                    }
                                    this.Add(license);
                                }
                            }
                            return true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    Loger.Write(strTarget + " Load License Error:", exp);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes every license as one JSON array, saved with AES, creating the directory first;
        /// returns false when there is no target or an exception was logged.
        /// </summary>
        private bool SaveToFile()
        {
            string strTarget = null;
            if (production != null)
            {
                strTarget = production.Id;
            }
            else if (member != null)
            {
                strTarget = member.Id;
            }

            bool successed = false;
            if (!string.IsNullOrEmpty(strTarget))
            {
                try
                {
                    lock (SyncRoot)
                    {
                        string filepath = Config.GetLicenseStorePath(strTarget);
                        FileInfo fileinfo = new FileInfo(filepath);
                        if (!fileinfo.Directory.Exists)
                        {
                            fileinfo.Directory.Create();
                        }
                        JArray children = new JArray();
                        foreach (var iapLicense in this)
                        {
                            JObject node = new JObject();
                            iapLicense.Save(node);
                            children.Add(node);
                        }
                        JsonFileUtils.Save(children, filepath, Encoding.UTF8, FileEncryptAlgorithm.AES);
                        successed = true;
                    }
                }
                catch (Exception exp)
                {
                    Loger.Write(strTarget + " Save InAppPurchaseLicenseCollection Licenses Error: ", exp);
                    successed = false;
                }
            }
            return successed;
        }

        public void DeleteFile()
        {
            string strTarget = null;
            if (production != null)
            {
                strTarget = production.Id;
            }
            else if (member != null)
            {
                strTarget = member.Id;
            }
            if (!string.IsNullOrEmpty(strTarget))
            {
                string filepath = Config.GetLicenseStorePath(strTarget);
                FileUtils.SafeDeleteFile(filepath);
            }
        }

        #region ILicenseStoreable Members

        /// <summary>
        /// Reloads the whole collection; the item argument is not used.
        /// </summary>
        public bool RequestLoad(InAppPurchaseLicense item)
        {
            return LoadFromFile();
        }

        public bool RequestSave(InAppPurchaseLicense item)
        {
            return SaveToFile();
        }

        /// <summary>
        /// Removes the item and rewrites the whole file.
        /// </summary>
        public bool RequestDelete(InAppPurchaseLicense item)
        {
            Remove(item);
            return SaveToFile();
        }

        #endregion
    }
}
