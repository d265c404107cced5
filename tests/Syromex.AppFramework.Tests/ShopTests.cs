/*
 * Exercises the in-app purchase flow of com.syromex.demo against the test server. The constructor
 * sets WasShopRequestTask's static key and IV to those of WasStub and takes the product from
 * ProductionManager. Dispose logs out, deletes the purchase and licence files, and drops the
 * product. The helpers run in sequence: Pro refreshes the purchase list and then the options of
 * ".pro", Ordered waits for a buy task and returns its BuyOrder, and Pay marks an order paid
 * through the server's stub/pay URL. The tests cover the catalogue, orders that stay unpaid until
 * Pay, the member sent with requests, and finding orders by email.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// The in-app purchase catalogue, buying and orders against the web-service stand-in, whose
    /// shop answers every order unpaid until the test pays it.
    /// </summary>
    public class ShopTests : IDisposable
    {
        private const string Demo = "com.syromex.demo";
        private Production production;
        /// <summary>
        /// Captured once; RequestsCarryTheMemberWhoIsLoggedOnNow shows that the same object reports
        /// whichever member has logged on since.
        /// </summary>
        private readonly Member member = MemberServices.CurrentMember;

        public ShopTests()
        {
            Assert.NotNull(TestServer.Address);
            // The order is sealed for the stand-in's shop with its own key, as for its address.
            WasShopRequestTask.encryptkey = Stubs.WasStub.SignKey;
            WasShopRequestTask.encryptIV = Stubs.WasStub.SignIV;
            production = ProductionManager.Instance.Productions.GetProduction(0, Demo);
        }

        public void Dispose()
        {
            // Only tests that registered a member leave one logged on, so the others skip the
            // logout.
            if (member.HasLogon)
                member.Logout(null).WaitDone(30000);
            production.InAppPurchases.DeleteFile();
            production.Licenses.DeleteFile();
            // The next test's GetProduction then works with a product that does not carry this
            // test's state.
            ProductionManager.Instance.Productions.Remove(production);
        }

        private static void Done(IAsyncTask task)
        {
            // Waits up to 30 seconds, then requires success and puts the task's ErrorText in the
            // failure message.
            Assert.True(task.WaitDone(30000));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
        }

        private IInAppPurchase Pro()
        {
            Done(production.InAppPurchases.Load(SyncLoadKind.Refresh, null));
            IInAppPurchase pro = production.InAppPurchases.Find(Demo + ".pro");
            Done(pro.Options.Load(SyncLoadKind.Refresh, null));
            return pro;
        }

        private static BuyOrder Ordered(IAsyncTask buy)
        {
            Done(buy);
            return (BuyOrder)buy.Result;
        }

        private static void Pay(BuyOrder order)
        {
            using (WebClient client = new WebClient())
                client.DownloadString(TestServer.Address + "stub/pay?order_id=" + order.OrderId);
        }

        [Fact]
        public void CatalogueLoadsPurchasesOptionsBundlesAndPrices()
        {
            IInAppPurchase pro = Pro();
            Assert.Equal("Demo Pro", pro.Name);
            Assert.Equal(2, pro.Options.Count);
            IInAppPurchaseOption year = pro.Options[0];
            Assert.Equal(11, year.Id);
            Assert.Equal(LicenseUnit.Year, year.LicenseUnit);
            Assert.Equal(59.90m, year.Prices.Get("USD", 2).Amount);
            // The lookup uses the lower-case code "eur" and still finds the euro price.
            Assert.Equal("€", year.DiscountPrices.Find("eur").Symbol);
            Assert.Equal(LicenseType.Computer, pro.Options[1].LicenseType);

            Done(pro.Bundles.Load(SyncLoadKind.Refresh, null));
            // The first item of the first bundle links the bundle with id "7" back to this
            // purchase.
            IInAppPurchaseBundleOption both = pro.Bundles[0].Items[0];
            Assert.Equal("7", both.Bundle.Id);
            Assert.Equal(pro.Id, both.IAPInfo.Id);
            Assert.Equal("EUR", both.DefaultCurrencyUnit);
        }

        [Fact]
        public void BuyOpensAnUnpaidOrderThatReloadsLicencesOnlyOncePaid()
        {
            IInAppPurchase pro = Pro();
            BuyOrder order = Ordered(pro.Buy(pro.Options[0], "USD", 2, PayWay.Default, null));
            Assert.NotEqual(0, order.OrderId);
            // Several items of the product, and a bundle, are ordered the same way.
            Assert.NotEqual(order.OrderId, Ordered(production.Buy(new[] { pro }, "EUR", PayWay.Default, new[] { 2 }, null)).OrderId);
            Done(pro.Bundles.Load(SyncLoadKind.Refresh, null));
            Assert.NotEqual(0, Ordered(pro.Buy(new[] { pro.Bundles[0].Items[0] }, null, new[] { 1 }, PayWay.Default, null)).OrderId);
            // The cart URL path follows the pay way: Default gives /myCart/, PayPal /checkout/ and
            // Embed /embed/index/, each with the same cart_code.
            Assert.Contains("/myCart/?cart_code=" + order.CartCode, order.CartUrl);
            Assert.Contains("/checkout/?cart_code=" + order.CartCode, new BuyOrder(member, order.Purchase, PayWay.PayPal) { CartCode = order.CartCode }.CartUrl);
            Assert.Contains("/embed/index/?cart_code=" + order.CartCode, new BuyOrder(member, order.Purchase, PayWay.Embed) { CartCode = order.CartCode }.CartUrl);

            int changed = 0;
            EventHandler onChange = (s, e) => changed++;
            member.LicenseChanged += onChange;
            try
            {
                IAsyncTask check = order.Check(null);
                Assert.True(check.WaitDone(30000));
                // While the order is unpaid, the check ends with error code 4002 and
                // LicenseChanged is not raised.
                Assert.Equal(4002, check.ErrorCode);
                Assert.Equal(0, changed);

                Pay(order);
                Done(order.Check(null));
                // The paid amount is the year option's USD price from the catalogue test, 59.90,
                // given as text.
                Assert.Equal("59.90", order.Amount);
                Assert.Equal(1, changed);
                // LicenseChanged fired once, yet the product's licence list stays empty after the
                // reload.
                Assert.Empty(production.Licenses);
            }
            finally
            {
                member.LicenseChanged -= onChange;
            }
        }

        [Fact]
        public void RequestsCarryTheMemberWhoIsLoggedOnNow()
        {
            // Member A counts their purchases and logs out; member B logs on in the same program.
            for (int i = 0; i < 2; i++)
            {
                string name = "buyer" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Done(new MemberServices().Register(name, "pw", name, name + "@example.com", null));
                Pro();
                // Reads member_id from the last request named appfunc.info.paynumber that the
                // server received.
                Assert.Equal(member.MemberId, SupportTests.LastRequest("appfunc.info.paynumber").Value<string>("member_id"));
                Done(member.Logout(null));
            }
        }

        [Fact]
        public void PaidOrderIsFoundByEmailListedAndCountedForTheMember()
        {
            string name = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Done(new MemberServices().Register(name, "pw", name, name + "@example.com", null));
            IInAppPurchase pro = Pro();
            BuyOrder order = Ordered(pro.Buy(pro.Options[0], "USD", 1, PayWay.PayPal, null));

            IOrderInfoAsyncTask find = production.GetOrder(name + "@example.com", null);
            Assert.True(find.WaitDone(30000));
            // Before payment, the email lookup finds no order, and the purchase's count of buys is
            // still 0.
            Assert.False(find.IsSuccessCompleted);
            Assert.Equal(0, pro.NumberOfBuy);

            // A fresh start of the product finds it before its catalogue has loaded.
            Pay(order);
            // Replacing the product object means the lookup below runs before any catalogue of the
            // new object has loaded.
            ProductionManager.Instance.Productions.Remove(production);
            production = ProductionManager.Instance.Productions.GetProduction(0, Demo);
            find = production.GetOrder(name + "@example.com", null);
            Done(find);
            Assert.Equal(order.OrderId, find.Order.OrderId);
            Assert.Equal(pro.Id, find.Order.OrderItems[0].Id);

            MemberOrderListTask list = new MemberOrderListTask(member.MemberId);
            list.Start();
            Done(list);
            // The order list comes back as a JObject; the value of its first property is the first
            // order item.
            JObject item = (JObject)((JProperty)list.ResultObject.First).Value;
            Assert.Equal(pro.Id, item.Value<string>("function_id"));
            Assert.Equal("1 year", item.Value<string>("auth_license_name"));

            Done(pro.Options.Load(SyncLoadKind.Refresh, null));
            // The count of buys changes only once the options are refreshed after the paid order.
            Assert.Equal(1, pro.NumberOfBuy);
        }
    }
}
