/*
 * A WAS request to "support.notify.emailCouponPrice" for an app function, price type and email,
 * with an optional license id.
 */
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class NotifyEmailCouponPriceTask : WasRequestTask
    {
        public NotifyEmailCouponPriceTask(string appId, string functionId, int licenseId, string priceType, string email, object userState)
            : base("support.notify.emailCouponPrice",true, new RequestParameter("app_id", appId),
            new RequestParameter("function_id", functionId),
            new RequestParameter("price_type", priceType),
            new RequestParameter("email", email))
        {
            this.userState = userState;
            // A license id of 0 leaves the license_id field out of the request.
            if (licenseId != 0)
            {
                this.parameters.Add(new RequestParameter("license_id", licenseId.ToString()));
            }

        }
    }
}
