/*
 * Creates feedback and coupon-notice requests as async tasks and refreshes the global web proxy.
 * Feedback tasks are started at once, while coupon notices are queued on the WasRequestTask
 * scheduler.
 */
using System.Globalization;
using Newtonsoft.Json;

using Syromex.AppFramework;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    //反馈服务器
    public class SupportServices : MarshalByRefLifetimeObject, ISupportServices, IComObjectAlive 
    {
        //发送反馈
        public IAsyncTask SendFeedBack(IProduction production, string email, string content, string imagePath,
            string logPath, object userState)
        {
            string productionId = string.Empty;
            string language = string.Empty;
            // Without a production, feedback is tagged with a fixed framework id and the current
            // culture name, such as "en-US".
            if (production != null)
            {
                productionId = production.Id;
                language = production.Language;
            }
            else
            {
                productionId = "com.syromex.waf";
                language = CultureInfo.CurrentCulture.Name;
            }

            FeedBackTask task = new FeedBackTask(MemberServices.LogonMemberId, email, content,
                productionId, language, imagePath, logPath, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// 邮件通知指定优惠活动测试人员（指定邮件）手动升级价
        /// </summary>
        /// <param name="production"></param>
        /// <param name="functionId"></param>
        /// <param name="email"></param>
        /// <param name="licenseId"></param>
        /// <returns></returns>
        public IAsyncTask NotifyEmailCouponPrice(IProduction production, string functionId, string email, string priceType,int licenseId,object userState)
        {
            // production must not be null because its Id is read directly; the task is returned
            // after queuing, not started here.
            NotifyEmailCouponPriceTask task = new NotifyEmailCouponPriceTask(production.Id, functionId, licenseId, priceType, email, userState);
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        //设置全局Web代理
        public void SetGlobalWebProxy()
        {
            // Reloading comes first, so InitDefaultProxy runs after SystemAttributeUtils has
            // refreshed its values.
            SystemAttributeUtils.Instance.Reload();
            // 自定义代理
            System.Net.HttpWebRequestHelper.InitDefaultProxy();
        }
    }
}
