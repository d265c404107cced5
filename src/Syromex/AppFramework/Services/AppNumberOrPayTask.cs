using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Asks how many times a member has paid for a function of a product.
    /// </summary>
    internal class AppNumberOrPayTask : WasRequestTask
    {
        public AppNumberOrPayTask(string memberId, string productionId, string purchaseId)
            : base("appfunc.info.paynumber", true, new RequestParameter("member_id", memberId),
                new RequestParameter("app_id", productionId), new RequestParameter("function_id", purchaseId))
        {
        }

        /// <summary>
        /// 0 when there is no result.
        /// </summary>
        public int NumberOfPay
        {
            get
            {
                var jo = ResultObject;
                if (jo != null)
                {
                    return jo.Value<int?>("number") ?? 0;
                }
                return 0;
            }
        }
    }
}
