/*
 * Sends an app.info.upgrade request with the product id and version code, the member id, and the
 * version code of the product that ProductionManager returns from GetWAFProduction. The reply is
 * exposed as an UpdateResponse built from ResultObject and the checked product.
 */
using Syromex.AppFramework.Common;
namespace Syromex.AppFramework.Services
{
    internal class UpdateCheckTask : WasRequestTask
    {
        private Production production;

        public UpdateCheckTask(Production production, string memberId)
            : base("app.info.upgrade", true, new RequestParameter("app_id", production.Id),
                                             new RequestParameter("member_id", memberId),
                                             new RequestParameter("app_ver", production.VersionCode.ToString()),
                                             new RequestParameter("wafver", ProductionManager.Instance.GetWAFProduction().VersionCode.ToString())
                                             )
        {
            // Kept so the response can be paired with the product it was checked for.
            this.production = production;
        }

        public UpdateResponse Response
        {
            get
            {
                // Builds a new UpdateResponse on every read, so repeated reads give separate
                // objects.
                return new UpdateResponse(production, ResultObject);
            }
        }
        /// <summary>
        /// 检查升级的返回结果，这是个异步操作，操作结束后此结果才能有效
        /// </summary>
        public override object Result
        {
            get
            {
                return Response;
            }
        }
    }
}
