/*
 * Drives purchases against the shop service. Each ShopBuyTask subclass turns the member's chosen
 * in-app purchases into an encrypted "sign" parameter through a WasBuy*Task request, schedules
 * that request and waits for a cart code and order id, which it stores in a BuyOrder. The caller
 * then opens one of the order's URLs and later calls BuyOrder.Check. Check's BuyStatusTask fetches
 * the order's details, copies them onto the same BuyOrder, logs the member in when login data
 * comes back, and reloads licenses once. WasConfigTask is separate: it builds the startup
 * configuration request, reporting install dates, authorized purchases and used productions.
 */
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Services
{
    #region Order

    /// <summary>
    /// Base for the three purchase-start tasks. Each subclass's OnWork builds its own shop request
    /// and hands it to RequestOrder. The BuyOrder created in the constructor is both the Order
    /// property and the task Result, so callers receive it whether or not a cart was obtained.
    /// </summary>
    class ShopBuyTask : AsyncTask
    {
        /// <summary>
        /// Protected so subclasses can pass it into their request classes; BuyLicensesTask sets it
        /// to the first of its items.
        /// </summary>
        protected IInAppPurchase purchaseItem;
        protected string currencyUnit;

        private BuyOrder order;

        public ShopBuyTask(Member member, IInAppPurchase purchaseItem,
            string currencyUnit, PayWay way, object userState)
            : base(userState)
        {
            this.purchaseItem = purchaseItem;
            this.currencyUnit = currencyUnit;

            this.order = new BuyOrder(member, purchaseItem, way);
        }

        /// <summary>
        /// Succeeds only when the JSON reply carries a non-empty cart_code and a non-zero order_id.
        /// For example, a reply with order_id 57 but an empty cart_code returns false and leaves
        /// the order untouched. Only on success are both values written to the order, which
        /// BuyStatusTask and the URL properties rely on afterwards.
        /// </summary>
        protected bool RequestOrder(WasShopRequestTask task)
        {
            bool ret = false;

            // Queued on the shared request scheduler; WaitTaskDone then blocks this task until
            // that request completes.
            WasRequestTask.Scheduler.Add(task);
            if (this.WaitTaskDone(task))
            {
                var cart_code = (task.ResultObject as JToken).Value<string>("cart_code");
                var order_id = (task.ResultObject as JToken).Value<int>("order_id");
                ret = !string.IsNullOrEmpty(cart_code) && order_id != 0;
                if (ret)
                {
                    order.OrderId = order_id;
                    order.CartCode = cart_code;
                }
            }

            return ret;
        }

        public BuyOrder Order
        {
            get { return order; }
        }

        public override object Result
        {
            get { return order; }
        }
    }

    /// <summary>
    /// Order record shared between the buy task that creates it and the status task that fills it
    /// in. OrderId and CartCode come from RequestOrder, and the remaining settable properties come
    /// from BuyStatusTask's reply.
    /// </summary>
    class BuyOrder : IBuyOrder
    {
        private IInAppPurchase purchase;
        private Member member;
        private int orderId;
        private string cartCode;
        private PayWay way;
        /// <summary>
        /// Guards ReloadLicense so licenses are refreshed at most once per order.
        /// </summary>
        private bool licenseReloaded;

        public BuyOrder(Member member, IInAppPurchase purchase, PayWay way)
        {
            this.member = member;
            this.purchase = purchase;
            this.way = way;
        }

        /// <summary>
        /// Refreshes the production's licenses, then the member's, blocking the calling task until
        /// each load finishes. Only after both does it raise the member's license-changed event, so
        /// listeners see both refreshed sets. The flag is set before the loads, so a second call is
        /// skipped even if the first loads did not succeed.
        /// </summary>
        public void ReloadLicense(AsyncTask task)
        {
            if (!licenseReloaded)
            {
                licenseReloaded = true;
                IAsyncTask task1 = purchase.OwnerProduction.Licenses.Load(SyncLoadKind.Refresh, null);
                task.WaitTaskDone(task1);
                task1 = member.Licenses.Load(SyncLoadKind.Refresh, null);
                task.WaitTaskDone(task1);
                member.FireLicenseChanged(EventArgs.Empty);
            }
        }

        #region IBuyOrder Members

        public IInAppPurchase Purchase
        {
            get { return purchase; }
        }

        public int OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }

        public string IAPId
        {
            get { return purchase.Id; }
        }

        public string ProductionId
        {
            get { return purchase.OwnerProduction.Id; }
        }

        public string CartCode
        {
            get { return cartCode; }
            set { cartCode = value; }
        }

        public PayWay PayWay
        {
            get { return way; }
        }
        public Member Member
        {
            get { return member; }
        }

        /// <summary>
        /// Picks the page to open for the cart: PayPal goes to the checkout page via PayPalUrl,
        /// Embed goes to the embedded page, and any other pay way goes to the regular cart page.
        /// All three embed CartCode, so the result is only meaningful after a successful
        /// RequestOrder.
        /// </summary>
        public string CartUrl
        {
            get
            {
                switch (way)
                {
                    case PayWay.PayPal:
                        return PayPalUrl;

                    case PayWay.Embed:
                        // The production's own language wins, and the global current language is
                        // used only when that is null or empty; e.g. production language "de"
                        // gives lang=de whatever the current language is.
                        string lang = this.purchase.OwnerProduction.Language;
                        if (string.IsNullOrEmpty(lang))
                            lang = ProductionManager.CurrentLanguage;
                        return string.Format("https://shop.storefront.example/embed/index/?cart_code={0}&lang={1}", cartCode, lang);

                    default:
                        lang = this.purchase.OwnerProduction.Language;
                        if (string.IsNullOrEmpty(lang))
                            lang = ProductionManager.CurrentLanguage;
                        return string.Format("https://shop.storefront.example/myCart/?cart_code={0}&lang={1}", cartCode, lang);
                }
                
            }
        }

        public string PayPalUrl
        {
            get
            {
                string lang = this.purchase.OwnerProduction.Language;
                if (string.IsNullOrEmpty(lang))
                    lang = ProductionManager.CurrentLanguage;
                return string.Format("https://shop.storefront.example/checkout/?cart_code={0}&lang={1}", cartCode, lang);
            }
        }

        /// <summary>
        /// Appends the numeric order id to the repurchase page. With order id 1024 the query ends
        /// in id=1024, and an order that never got an id yields id=0.
        /// </summary>
        public string RePurchaseUrl
        {
            get
            {
                string url = "https://shop.storefront.example/default/repurchase/?id=";
                url += orderId;
                return url;
            }
        }

        /// <summary>
        /// Amount through TrackHost stay unset until a successful BuyStatusTask copies them from
        /// the shop's order reply.
        /// </summary>
        private string amount;
        public string Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        private string openWebpage;
        public string OpenWebpage
        {
            get { return openWebpage; }
            set { openWebpage = value; }
        }

        /// <summary>
        /// Starts a status query for this order and returns the scheduled task; its completion
        /// handler writes the reply back into this same object. The query captures OrderId when it
        /// is constructed, so call this only after the order id has been set.
        /// </summary>
        public IAsyncTask Check(object userState)
        {
            BuyStatusTask task = new BuyStatusTask(this, userState);
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        /// <summary>
        /// UserEmail through UserType are copied from the reply's login_info object when one is
        /// present.
        /// </summary>
        private string userEmail;
        public string UserEmail
        {
            get { return userEmail; }
            set { userEmail = value; }
        }

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        private string userPassword;
        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        private string userType;
        public string UserType
        {
            get { return userType; }
            set { userType = value; }
        }

        public string OrderNum
        {
            get;
            set;
        }

        public string Phone
        {
            get;
            set;
        }

        /// <summary>
        /// Holds one slot per entry in the reply's order_items array. Slots for entries that are
        /// not JSON objects stay null, and the property keeps its previous value when the array is
        /// missing or empty.
        /// </summary>
        public IOrderItem[] OrderItems
        {
            get;
            set;
        }

        public string BuyMail
        {
            get;
            set;
        }

        public string TrackHost
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Immutable pairing of a purchased function with the license it was bought under, built from
    /// one order_items entry.
    /// </summary>
    class OrderItem : IOrderItem, INamespaceId
    {
        private string id;
        private string name;

        private string licenseId;
        private string licenseName;

        public OrderItem(string id, string name, string licenseId, string licenseName)
        {
            this.id = id;
            this.name = name;

            this.licenseId = licenseId;
            this.licenseName = licenseName;
        }

        #region INamespaceId 成员

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        #endregion

        #region IOrderItem 成员

        public string LicenseId
        {
            get { return licenseId; }
        }

        public string LicenseName
        {
            get { return licenseName; }
        }

        #endregion
    }

    /// <summary>
    /// Queries shop.order.get for one order. On success it copies the reply onto the BuyOrder,
    /// signs the member in if login data came back, and reloads licenses.
    /// </summary>
    class BuyStatusTask : WasRequestTask
    {
        private BuyOrder order;

        /// <summary>
        /// The order_id parameter is formatted once here, so an id assigned to the order later is
        /// not sent.
        /// </summary>
        public BuyStatusTask(BuyOrder order, object userState)
            : base("shop.order.get", true, new RequestParameter("order_id", order.OrderId.ToString()))
		{
            this.order = order;
            this.userState = userState;
        }

        /// <summary>
        /// Runs the base handling first, then does nothing more unless the request succeeded.
        /// </summary>
        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            base.OnCompleted(e);

            if (e.Status == TaskCompletedStatus.Success)
            {
                // Captured before the reply is applied; it supplies the login task below.
                var member = order.Member;

                order.Amount = (ResultObject as JToken).Value<string>("amount");
                order.OpenWebpage = (ResultObject as JToken).Value<string>("open_webpage");
                order.OrderNum = (ResultObject as JToken).Value<string>("order_num");
                order.Phone = (ResultObject as JToken).Value<string>("phone");
                order.BuyMail = (ResultObject as JToken).Value<string>("email");
                order.TrackHost = (ResultObject as JToken).Value<string>("track_url");


                JArray itemArray = ResultObject["order_items"] as JArray;
                if (itemArray != null && itemArray.Count > 0)
                {
                    order.OrderItems = new IOrderItem[itemArray.Count];
                    for (int i = 0; i < itemArray.Count; i++)
                    {
                        JObject lic = itemArray[i] as JObject;
                        if (lic != null)
                        {
                            order.OrderItems[i] = new OrderItem(lic.Value<string>("function_id"),
                                lic.Value<string>("function_name"), lic.Value<string>("license_id"),
                                lic.Value<string>("license_name"));

                        }
                    }
                }

                // When login_info is present, its fields are stored on the order and a member
                // login task built from it is executed with this request's LastModifiedTime.
                // Without it the member is left as is.
                JObject user = ResultObject["login_info"] as JObject;
                if (user != null)
                {
                    order.UserEmail = user.Value<string>("user_email");
                    order.UserName = user.Value<string>("user_name");
                    order.UserPassword = user.Value<string>("user_password");
                    order.UserType = user.Value<string>("user_type");
                    this.ExecuteTask(member.GetLoginTask(user,
                       this.LastModifiedTime, null));
                }

                // Called on every successful check, but ReloadLicense's own flag limits the
                // refresh to the first one.
                order.ReloadLicense(this);
            }
        }
    }

    #endregion

    #region Start Pay

    /// <summary>
    /// Buys a quantity of one in-app purchase, optionally under a specific license option.
    /// </summary>
    class BuyLicenseTask : ShopBuyTask
    {
        private IInAppPurchaseOption option;
        private int number;

        public BuyLicenseTask(Member member, IInAppPurchase purchaseItem,
            string currencyUnit,
            IInAppPurchaseOption option, int number, PayWay way, object userState)
            : base(member, purchaseItem, currencyUnit, way, userState)
        {
            this.option = option;
            this.number = number;
        }

        /// <summary>
        /// Builds the single-item shop request from the order's member and pay way, then lets
        /// RequestOrder fill the order.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            WasBuyLicenseTask task = new WasBuyLicenseTask(Order.Member, purchaseItem, 
                this.currencyUnit, option, number, Order.PayWay);

            return this.RequestOrder(task);
        }
    }

    /// <summary>
    /// Buys several in-app purchases in one cart. purchaseItems and numbers are parallel, with
    /// numbers[i] being the quantity of purchaseItems[i].
    /// </summary>
    class BuyLicensesTask : ShopBuyTask
    {
        private IInAppPurchase[] purchaseItems;
        private int[] numbers;

        /// <summary>
        /// The base order is built from purchaseItems[0], so the array must hold at least one
        /// element or this constructor throws before anything is sent.
        /// </summary>
        public BuyLicensesTask(Member member,
            IInAppPurchase[] purchaseItems, string currencyUnit,
            PayWay way, int[] numbers, object userState)
            : base(member, purchaseItems[0], currencyUnit, way, userState)
        {
            this.purchaseItems = purchaseItems;
            this.numbers = numbers;
        }

        protected override bool OnWork(object workUserState)
        {
            WasBuyLicensesTask task = new WasBuyLicensesTask(Order.Member, purchaseItems,
                this.currencyUnit, Order.PayWay, numbers);

            return this.RequestOrder(task);
        }
    }

    /// <summary>
    /// Buys a bundle made of several options, with numbers holding one quantity per option.
    /// </summary>
    class BuyBundleTask : ShopBuyTask
    {
        private IInAppPurchaseBundleOption[] options;
        private int[] numbers;

        public BuyBundleTask(Member member, InAppPurchase purchaseItem,
            string currencyUnit, IInAppPurchaseBundleOption[] options, int[] numbers,
            PayWay way, object userState)
            :base(member, purchaseItem, currencyUnit, way, userState)
        {
            this.purchaseItem = purchaseItem;
            this.currencyUnit = currencyUnit;
            this.options = options;
            this.numbers = numbers;
        }

        protected override bool OnWork(object workUserState)
        {
            WasBuyBundleTask task = new WasBuyBundleTask(Order.Member, purchaseItem,
                this.currencyUnit, options, numbers, Order.PayWay);

            return this.RequestOrder(task);
        }
    }

    #endregion

    #region WasRequest

    /// <summary>
    /// WasShop Request Task base
    /// </summary>
    class WasShopRequestTask : HttpRequestJsonTask
    {
        // The shop's sealing key and IV for "sign" are not in the repository; these placeholders
        // stay the defaults, and tests point them at the shop stand-in's own key.
        internal static string encryptkey = "<ENCRYPT_KEY>";
        internal static string encryptIV = "<ENCRYPT_IV>";

        /// <summary>
        /// Every shop request posts to the configured shop service URL. It sends the caller's
        /// parameters followed by the method name, client sign, fixed key and the data-collection
        /// member id.
        /// </summary>
        public WasShopRequestTask(string method, params RequestParameter[] parameters)
            : base(Syromex.AppFramework.Configuration.Config.ShopServiceUrl, parameters)
        {
            this.parameters.Add(new RequestParameter("method", method));
            this.parameters.Add(new RequestParameter("client_sign", ClientSignManager.ClientSign));
            this.parameters.Add(new RequestParameter("key", "<API_KEY>"));
            this.parameters.Add(new RequestParameter("tmp_member_id", MemberServices.DataCollectionMemberId));
        }
    }

    /// <summary>
    /// Shop request for method index carrying a single item.
    /// </summary>
    class WasBuyLicenseTask : WasShopRequestTask
    {
        /// <summary>
        /// The sign comes from a static method because it has to be computed before the base
        /// constructor runs.
        /// </summary>
        public WasBuyLicenseTask(Member member, IInAppPurchase purchaseItem, string currencyUnit,
            IInAppPurchaseOption option, int number, PayWay way)
            : base("index", new RequestParameter("sign", GetBuySign(member, purchaseItem, currencyUnit, option, number, way)))
        {
        }

        /// <summary>
        /// Builds a compact JSON payload, encrypts it with AES under encryptkey and encryptIV using
        /// UTF-8 and zero padding, and base64-encodes the bytes. Member id and email are included
        /// only for a logged-on member, bundle_id is always 0, and fun is a single object with
        /// function_id and qty.
        /// </summary>
        private static string GetBuySign(Member member, IInAppPurchase purchaseItem, string currencyUnit,
            IInAppPurchaseOption option, int number, PayWay way)
        {
            var prod = purchaseItem.OwnerProduction;
            JObject sign = new JObject();

            if (member.HasLogon)
            {
                sign["member_id"] = member.Id;
                sign["email"] = member.Email;
            }
            sign["lang"] = prod.Language;
            sign["currency"] = currencyUnit;
            sign["sku"] = prod.Sku;
            sign["pay_way"] = PayWayHelper.ToWasString(way);
            sign["bundle_id"] = 0;
            sign["price_type"] = purchaseItem.PriceType;

            JObject fun = new JObject();
            sign["fun"] = fun;
            fun["function_id"] = purchaseItem.Id;
            fun["qty"] = number;

            // license_id and coupon_id appear only when an option was chosen; without one the shop
            // receives just the function and quantity.
            if (option != null)
            {
                fun["license_id"] = option.Id;
                fun["coupon_id"] = option.CouponId;
            }

            return SafeBase64Convert.ToBase64String(EncryptHelper.AES_EncryptBytes(sign.ToString(Newtonsoft.Json.Formatting.None), encryptkey, encryptIV, Encoding.UTF8, PaddingMode.Zeros));
        }
    }

    class WasBuyLicensesTask : WasShopRequestTask
    {
        public WasBuyLicensesTask(Member member,
            IInAppPurchase[] purchaseItems, string currencyUnit,
            PayWay way, int[] numbers)
            : base("index", new RequestParameter("sign", GetBuySign(member, purchaseItems, currencyUnit, way, numbers)))
        {
        }

        /// <summary>
        /// Uses the same envelope as the single-item sign, but lang, sku and price_type come from
        /// the first item, and fun is an array with one entry per item.
        /// </summary>
        private static string GetBuySign(Member member, IInAppPurchase[] purchaseItems, string currencyUnit,
            PayWay way, int[] numbers)
        {
            var purchaseItem = purchaseItems[0];
            var prod = purchaseItem.OwnerProduction;
            JObject sign = new JObject();

            if (member.HasLogon)
            {
                sign["member_id"] = member.Id;
                sign["email"] = member.Email;
            }
            sign["lang"] = prod.Language;
            sign["currency"] = currencyUnit;
            sign["sku"] = prod.Sku;
            sign["pay_way"] = PayWayHelper.ToWasString(way);
            sign["bundle_id"] = 0;
            sign["price_type"] = purchaseItem.PriceType;

            JArray fun = new JArray();
            sign["fun"] = fun;
            int index=0;
            foreach (var item in purchaseItems)
            {
                JObject fitem = new JObject();
                fitem["function_id"] = item.Id;
                // numbers is read by position, so it must be at least as long as purchaseItems;
                // e.g. two items with numbers {1, 3} produce qty 1 and qty 3.
                fitem["qty"] = numbers[index++];
                // Items without a selected option (id 0 or less) are sent without license_id.
                if (item.SelectedOptionId > 0)
                {
                    fitem["license_id"] = item.SelectedOptionId;
                }
                fun.Add(fitem);
            }

            return SafeBase64Convert.ToBase64String(EncryptHelper.AES_EncryptBytes(sign.ToString(Newtonsoft.Json.Formatting.None), encryptkey, encryptIV, Encoding.UTF8, PaddingMode.Zeros));
        }
    }

    /// <summary>
    /// Shop request for method recommend, used for bundles.
    /// </summary>
    class WasBuyBundleTask : WasShopRequestTask
    {
        public WasBuyBundleTask(Member member, IInAppPurchase purchaseItem,
            string currencyUnit,
            IInAppPurchaseBundleOption[] options, int[] numbers, PayWay way)
            : base("recommend", new RequestParameter("sign", GetBuySign(
                member, purchaseItem, currencyUnit, options, numbers, way)))
        {
        }

        /// <summary>
        /// Unlike the other signs, fun is an object keyed by position ("0", "1", ...), and
        /// bundle_id is taken from the options rather than fixed at 0.
        /// </summary>
        private static string GetBuySign(Member member, IInAppPurchase purchaseItem,
            string currencyUnit,
            IInAppPurchaseBundleOption[] options, int[] numbers, PayWay way)
        {
            var prod = purchaseItem.OwnerProduction;

            JObject sign = new JObject();
            if (member.HasLogon)
            {
                sign["member_id"] = member.Id;
                sign["email"] = member.Email;
            }
            sign["lang"] = prod.Language;
            sign["currency"] = currencyUnit;
            sign["sku"] = prod.Sku;
            sign["pay_way"] = PayWayHelper.ToWasString(way);
            sign["price_type"] = purchaseItem.PriceType;

            JObject fun = new JObject();
            sign["fun"] = fun;

            int index = 0;
            foreach (IInAppPurchaseBundleOption bOption in options)
            {
                JObject item = new JObject();
                fun.Add(index.ToString(), item);
                // Overwritten on each pass, so the last option's bundle id is the one sent; with
                // no options the key is absent.
                sign["bundle_id"] = bOption.Bundle.Id;
                item["function_id"] = bOption.IAPInfo.Id;
                item["license_id"] = bOption.Id;
                item["qty"] = numbers[index];
                item["coupon_id"] = bOption.CouponId;

                // When no currency was given, each option's default currency replaces it, so the
                // last option's default ends up in the payload.
                if (string.IsNullOrEmpty(currencyUnit))
                {
                    sign["currency"] = bOption.DefaultCurrencyUnit;
                }

                index++;
            }

            return SafeBase64Convert.ToBase64String(EncryptHelper.AES_EncryptBytes(sign.ToString(Newtonsoft.Json.Formatting.None), encryptkey, encryptIV, Encoding.UTF8, PaddingMode.Zeros));
        }
    }

    /// <summary>
    /// Builds the common.init.get request describing this installation. It sends the logged-on
    /// member, the framework production's version, the language, install dates, authorized
    /// purchases and used productions.
    /// </summary>
    class WasConfigTask : WasRequestTask
    {
        const string configInitURL = "common.init.get";

        public WasConfigTask(string lang)
            : base(configInitURL, true)
        {
            parameters.Add(new RequestParameter("member_id", MemberServices.LogonMemberId));
            var waf = ProductionManager.Instance.GetWAFProduction();
            parameters.Add(new RequestParameter("wafver", waf.VersionName));
            // Drops any lang parameter already present, matched case-insensitively by Predicate,
            // so the request carries only the lang passed in.
            parameters.RemoveAll(Predicate);
            parameters.Add(new RequestParameter("lang", lang));

            #region Production Install Date

            // Collects one single-key object per entry, mapping an id to its install date
            // converted to UTC and written as yyyy-MM-dd with the invariant culture.
            JArray prodArray = new JArray();
            List<IInAppPurchase> purchaseItems = new List<IInAppPurchase>();

            foreach (var production in ProductionManager.Instance.Productions)
            {
                // Only installed productions other than the framework itself are reported.
                if (!production.IsWAF)
                {
                    if (production.IsInstalled)
                    {
                        // Emptied before each load so items of an earlier production cannot be
                        // reported under this one.
                        purchaseItems.Clear();
                        production.InAppPurchases.LoadLocal(purchaseItems);
                        prodArray.Add(new JObject(new JProperty(production.Id,
                            production.OriginalInstallDate.ToUniversalTime().ToString("yyyy-MM-dd",
                            System.Globalization.CultureInfo.InvariantCulture))));

                        foreach (IInAppPurchase item in purchaseItems)
                        {
                            // Only items flagged IsAppSon == 1 get their own entry. A built-in
                            // item reuses the production's install date under the item id;
                            // otherwise an installed package with the same id contributes its own
                            // date. Items matching neither are skipped.
                            if (item.IsAppSon == 1)
                            {
                                if (item.IsBuiltin)
                                {
                                    JObject jobj = new JObject();
                                    jobj.Add(new JProperty(item.Id,
                               production.OriginalInstallDate.ToUniversalTime().ToString("yyyy-MM-dd",
                               System.Globalization.CultureInfo.InvariantCulture)));
                                    prodArray.Add(jobj);
                                    continue;
                                }

                                ProductionPackage package = production.Packages.Find(item.Id);
                                if (package != null && package.IsInstalled)
                                {
                                    JObject jobj = new JObject();
                                    jobj.Add(new JProperty(package.Id,
                               package.OriginalInstallDate.ToUniversalTime().ToString("yyyy-MM-dd",
                               System.Globalization.CultureInfo.InvariantCulture)));
                                    prodArray.Add(jobj);
                                    continue;
                                }
                            }
                        }


                    }
                }
            }

            #endregion

            #region Iap Id (License)

            purchaseItems.Clear();
            JArray iapArray = new JArray();
            List<InAppPurchaseLicense> licList = new List<InAppPurchaseLicense>();
            // The member's license collection is cast to InAppPurchaseLicenseCollection to load
            // its local licenses. Without a current member, auth is sent as an empty array.
            if (MemberServices.CurrentMember != null)
            {
                ((InAppPurchaseLicenseCollection)MemberServices.CurrentMember.Licenses).LoadLocal(licList);
                foreach (var item in licList)
                {
                    // Only licenses whose check returns OK are reported, by the id of their in-app
                    // purchase; two valid licenses for the same purchase add that id twice.
                    if (item.Check(null) == AuthorizationStatus.OK)
                    {
                        iapArray.Add(item.IAPInfo.Id);
                    }
                }
            }
            licList.Clear();

            #endregion

            #region Used Prods

            JArray used = new JArray();
            // UserOperationsManager fills this array with the used productions that are sent as
            // startup.
            UserOperationsManager.Instance.LoadUsedProds(used);

            #endregion

            // The three arrays are sent as their JSON text.
            parameters.Add(new RequestParameter("install", prodArray.ToString(), true));
            parameters.Add(new RequestParameter("auth", iapArray.ToString(), true));
            parameters.Add(new RequestParameter("startup", used.ToString(), true));
        }

        /// <summary>
        /// Matches parameters named lang in any letter case, for the RemoveAll call in the
        /// constructor.
        /// </summary>
        private bool Predicate(RequestParameter para)
        {
            if (para.Name.Equals("lang", StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }
    }

    #endregion
}
