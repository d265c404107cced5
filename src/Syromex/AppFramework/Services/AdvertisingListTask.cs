/*
 * Builds an app.show.get service request with the product's id and the index, upgrade and footer
 * display types.
 */
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class AdvertisingListTask : WasRequestTask
    {
        public AdvertisingListTask(Production production)
            : base("app.show.get", true, new RequestParameter("app_id", production.Id), new RequestParameter("type", "index,upgrade,footer"))
        {
            
        }
        

    }
}
