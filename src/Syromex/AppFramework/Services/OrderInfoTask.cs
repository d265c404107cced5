/*
 * Runs the shop.order.find request and takes order_id and function_id from its data. It then
 * resolves the purchase on the production with the stored id and runs BuyStatusTask as a nested
 * task on a new BuyOrder carrying that id. Order and Result stay null unless every step succeeds.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Finds the last order of a product bought with an email address, then reads the order
    /// itself the way IBuyOrder.Check does (shop.order.get).
    /// </summary>
    internal class OrderInfoTask : WasRequestTask, IOrderInfoAsyncTask
    {
        private string productionId;
        private BuyOrder order;

        public OrderInfoTask(string email, string productionId, object userState)
            : base("shop.order.find", true, new RequestParameter("email", email), new RequestParameter("app_id", productionId))
        {
            this.productionId = productionId;
            this.userState = userState;
        }

        protected override bool OnWork(object workUserState)
        {
            if (!base.OnWork(workUserState) || ResultObject == null)
                return false;

            // A missing order_id becomes 0, which fails the task just like an unknown production
            // or function.
            int orderId = ResultObject.Value<int?>("order_id") ?? 0;
            Production production = ProductionManager.Instance.Productions.Find(productionId);
            IInAppPurchase purchase = production != null ? production.InAppPurchases.Get(ResultObject.Value<string>("function_id")) : null;
            if (orderId == 0 || purchase == null)
                return false;

            BuyOrder found = new BuyOrder(MemberServices.CurrentMember, purchase, PayWay.Default);
            found.OrderId = orderId;
            if (!this.ExecuteTask(new BuyStatusTask(found, null)))
                return false;
            // Assigned only after the status check, so a failed check never exposes a half-read
            // order.
            order = found;
            return true;
        }

        public IBuyOrder Order
        {
            get { return order; }
        }

        public override object Result
        {
            get { return order; }
        }
    }
}
