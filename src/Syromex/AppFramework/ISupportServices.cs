/*
 * COM-alive support service: sends feedback with image and log paths, asks for coupon price emails
 * by function id, price type and license id, and sets the global web proxy.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Remoting;

namespace Syromex.AppFramework
{
    public interface ISupportServices : IComObjectAlive
    {
        IAsyncTask SendFeedBack(IProduction production, string email,string content, string imagePath, string logPath, object userState);
        IAsyncTask NotifyEmailCouponPrice(IProduction production, string functionId, string email, string priceType
            , int licenseId, object userState);
        void SetGlobalWebProxy();
    }
}
