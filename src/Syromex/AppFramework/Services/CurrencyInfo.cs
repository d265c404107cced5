/*
 * Holds priced amounts and the collections that load in-app purchase options and bundles for an
 * InAppPurchase owner. CurrencyInfo pairs an amount with a unit, derives a display symbol from the
 * unit, and formats or combines amounts of the same unit. The option and bundle collections each
 * build a request task in DoLoad and queue it on WasRequestTask.Scheduler. They fill themselves
 * from the JSON result in a completion handler that always ends by calling BaseOnLoad.
 * CurrencyInfoCollection looks up a price by unit and scales it by a quantity.
 */
using System;
using Syromex.AppFramework.COM;
using System.Globalization;

namespace Syromex.AppFramework.Services
{
    internal class CurrencyInfo : ICurrencyInfo
    {
        private decimal amount;
        private string unit;
        private string symbol;
        private bool symbolfirst;
        public CurrencyInfo(string unit, decimal amount)
        {
            // This must be set before SymbolFromUnit runs, because that method clears it for a
            // unit whose symbol follows the number.
            symbolfirst = true;
            this.unit = unit;
            this.amount = amount;
            this.symbol = SymbolFromUnit(unit);
        }
        /// <summary>
        /// The unit is matched case-insensitively via ToUpper. A null, empty or unlisted unit gives
        /// an empty symbol, so the amount is shown bare. Only JPY places its symbol after the
        /// number.
        /// </summary>
        private string SymbolFromUnit(string unit)
        {
            if (!string.IsNullOrEmpty(unit))
            {
                switch (unit.ToUpper())
                {
                    case "USD": return "$";
                    case "EUR": return "€";
                    case "JPY": symbolfirst = false; return "円";
                    case "RMB":
                    case "CNY":
                        return "¥";
                      
                    case "BRL": return "R$";
                    case "MXN": return "Mex$";
                    default:
                        {
                            return string.Empty;
                        }
                }
            }
            return string.Empty;
        }
        public override string ToString()
        {
            return this.ToString(1);
        }
        /// <summary>
        /// Scales the unit amount by number and formats it with two decimals in the current
        /// culture. Example: unit "usd", amount 2.5 and number 3 give "$7.50" under a culture that
        /// uses a dot; JPY 100 with number 1 gives "100.00円".
        /// </summary>
        public string ToString(int number)
        {
            decimal value = this.amount * number;
            if (symbolfirst)
            {
                return this.symbol + value.ToString("f2", CultureInfo.CurrentCulture);
            }
            return value.ToString("f2", CultureInfo.CurrentCulture) + this.symbol;
        }
        #region ICurrency 成员
        /// <summary>
        /// Units must match exactly and case-sensitively, unlike CurrencyInfoCollection.Find, so
        /// "usd" and "USD" cannot be combined. A mismatch throws InvalidCastException. Neither
        /// operand is changed; a new instance is returned.
        /// </summary>
        public ICurrencyInfo Subtract(ICurrencyInfo rightCurrency)
        {
            if (string.Equals(this.Unit, rightCurrency.Unit, StringComparison.Ordinal))
            {
                return new CurrencyInfo(this.Unit, this.Amount - rightCurrency.Amount);
            }
            throw new InvalidCastException("The unit is not consistent");
        }
        public ICurrencyInfo Add(ICurrencyInfo rightCurrency)
        {
            if (string.Equals(this.Unit, rightCurrency.Unit, StringComparison.Ordinal))
            {
                return new CurrencyInfo(this.Unit, this.Amount + rightCurrency.Amount);
            }
            throw new InvalidCastException("The unit is not consistent");
        }
        public decimal Amount
        {
            get { return this.amount; }
        }
        public string Unit
        {
            get { return this.unit; }
        }
        public string Symbol
        {
            get { return this.symbol; }
        }
        public bool SymbolFirst
        {
            get { return this.symbolfirst; }
        }
        #endregion
    }



    internal class InAppPurchaseOptionCollection : SyncCustomCollection<InAppPurchaseOption, IInAppPurchaseOption>, IInAppPurchaseOptionCollection
    {
        private InAppPurchase owner;
        public InAppPurchaseOptionCollection(InAppPurchase owner)
        {
            this.owner = owner;
            languageSensitive = true;
        }
        public IInAppPurchaseOption this[int index]
        {
            get { return this.list[index]; }
        }
        /// <summary>
        /// The price request and the owner's purchased-count task run as one MultiAsyncTask, so
        /// whoever waits on the returned task waits for both. Only the price task is wired to
        /// OnLoad.
        /// </summary>
        protected override Tasks.IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            AppPriceGetTask task = new AppPriceGetTask(this.owner.OwnerProduction.LogonMemberId, this.owner.OwnerProduction.Id, this.owner.Id, this.owner.PriceType, userState);
            task.Completed += new Tasks.AsyncTaskCompletedEventHandler(OnLoad);
            // The member's purchase count of the item (NumberOfBuy) loads with its options.
            Tasks.MultiAsyncTask tasks = new Tasks.MultiAsyncTask(null, userState);
            tasks.Add(task);
            tasks.Add(this.owner.GetPurchasedCountTask());
            WasRequestTask.Scheduler.Add(tasks);
            return tasks;
        }
        /// <summary>
        /// On success the owner reads the whole result first. Then each object in the "license"
        /// array becomes an option, and the list is sorted by Order. BaseOnLoad is called whatever
        /// the status, so the base class is notified of failed loads too.
        /// </summary>
        private void OnLoad(object sender, Tasks.AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == Tasks.TaskCompletedStatus.Success)
            {
                AppPriceGetTask task = (AppPriceGetTask)e.Task;
                Newtonsoft.Json.Linq.JObject obj = task.ResultObject;
                owner.Load(obj);
                foreach (Newtonsoft.Json.Linq.JObject child in obj["license"])
                {
                    InAppPurchaseOption inApp = new InAppPurchaseOption(child);
                    this.Add(inApp);
                }
                this.Sort(OrderComparson);
            }
            this.BaseOnLoad(sender, e);
        }
        /// <summary>
        /// Null entries sort before non-null ones and two nulls compare equal; non-null options
        /// compare by Order.
        /// </summary>
        private int OrderComparson(IInAppPurchaseOption a, IInAppPurchaseOption b)
        {
            if (a != null && b != null)
            {
                return a.Order.CompareTo(b.Order);
            }
            else if (a != null)
            {
                return 1;
            }
            else if (b != null)
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Linear search that returns the first option with the given Id, or null when none
        /// matches.
        /// </summary>
        public IInAppPurchaseOption Find(int id)
        {
            foreach (IInAppPurchaseOption child in this)
            {
                if (child.Id == id)
                {
                    return child;
                }
            }
            return null;
        }
    }

    internal class InAppPurchaseBundleCollection : SyncCustomCollection<InAppPurchaseBundle, IInAppPurchaseBundle>, IInAppPurchaseBundleCollection
    {
        private InAppPurchase owner;
        public InAppPurchaseBundleCollection(InAppPurchase owner)
        {
            this.owner = owner;
            languageSensitive = true;
        }
        public IInAppPurchaseBundle this[int index]
        {
            get { return this.list[index]; }
        }
        /// <summary>
        /// Issues a single bundle-list request with no purchased-count task, and returns that same
        /// task for callers to wait on.
        /// </summary>
        protected override Tasks.IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            AppBundleListsGetTask task = new AppBundleListsGetTask(this.owner.OwnerProduction.LogonMemberId, this.owner.OwnerProduction.Id, this.owner.Id);
            task.Completed += new Tasks.AsyncTaskCompletedEventHandler(OnLoad);
            WasRequestTask.Scheduler.Add(task);
            return task;
        }
        /// <summary>
        /// Each property of the result object whose value is a JSON object becomes a bundle; other
        /// properties are skipped. Bundles keep the order of the JSON and are not sorted.
        /// </summary>
        private void OnLoad(object sender, Tasks.AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == Tasks.TaskCompletedStatus.Success)
            {
                AppBundleListsGetTask task = (AppBundleListsGetTask)e.Task;
                Newtonsoft.Json.Linq.JObject obj = task.ResultObject;
                if (obj.HasValues)
                {
                    foreach (Newtonsoft.Json.Linq.JProperty child in obj.Children())
                    {
                        Newtonsoft.Json.Linq.JObject json = child.Value as Newtonsoft.Json.Linq.JObject;
                        if (json != null)
                        {
                            InAppPurchaseBundle inApp = new InAppPurchaseBundle(json);
                            this.Add(inApp);
                        }
                    }
                }
            }
            this.BaseOnLoad(sender, e);
        }
        /// <summary>
        /// Ids are strings compared with ==, so the match is ordinal and case-sensitive.
        /// </summary>
        public IInAppPurchaseBundle Find(string id)
        {
            foreach (IInAppPurchaseBundle child in this)
            {
                if (child.Id == id)
                {
                    return child;
                }
            }
            return null;
        }
    }

    internal class InAppPurchaseBundleOptionCollection : CustomCollection<InAppPurchaseBundleOption, IInAppPurchaseBundleOption>, IInAppPurchaseBundleOptionCollection
    {
        public IInAppPurchaseBundleOption this[int index]
        {
            get { return this.list[index]; }
        }
        /// <summary>
        /// Matches on the Id of each entry's IAPInfo, not on an Id of the bundle option itself.
        /// </summary>
        public IInAppPurchaseBundleOption Find(string id)
        {
            foreach (IInAppPurchaseBundleOption child in this)
            {
                if (child.IAPInfo.Id == id)
                {
                    return child;
                }
            }
            return null;
        }
    }


    internal class CurrencyInfoCollection : CustomCollection<CurrencyInfo, ICurrencyInfo>, ICurrencyInfoCollection
    {
        public ICurrencyInfo this[int index]
        {
            get { return this.list[index]; }
        }

        public CurrencyInfo Add(string unit, decimal amount)
        {
            CurrencyInfo currency = new CurrencyInfo(unit, amount);
            this.Add(currency);
            return currency;
        }
        #region ICurrencyCollection 成员
        /// <summary>
        /// Looks up unit and falls back to the first entry when there is no match. The stored
        /// instance is returned as is only for number 1. Otherwise a new CurrencyInfo is built with
        /// the unit as passed and the found amount times number. Example: entries USD 1.99,
        /// Get("usd", 3) gives unit "usd", amount 5.97 and symbol "$". With no entries at all, the
        /// result has amount 0.
        /// </summary>
        public ICurrencyInfo Get(string unit, int number)
        {
            ICurrencyInfo currency = this.Find(unit);
            if (currency == null && this.Count > 0)
            {
                currency = this[0];
            }
            if (number == 1 && currency != null)
            {
                return currency;
            }
            if (currency != null)
            {
                return new CurrencyInfo(unit, number * currency.Amount);
            }
            return new CurrencyInfo(unit, 0);
        }
        /// <summary>
        /// Ignores case under the current culture, so "usd" finds a "USD" entry; returns the first
        /// match or null.
        /// </summary>
        public ICurrencyInfo Find(string unit)
        {
            foreach (ICurrencyInfo child in this)
            {
                if (string.Equals(child.Unit, unit, StringComparison.CurrentCultureIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }
        #endregion
    }
}
