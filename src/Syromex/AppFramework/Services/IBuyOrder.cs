/*
 * Carries the data of a purchase order: cart and payment links, the product and in-app purchase
 * ids, buyer account details, tracking host and the ordered items. Most fields can be both read
 * and set. Check takes a caller state object and returns an IAsyncTask, so checking the order runs
 * asynchronously.
 */
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Modules;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
  public interface IBuyOrder
  {
    /// <summary>
    /// 购物车结算页面地址
    /// </summary>
    string CartUrl { get; }

    int OrderId { get; }

    IAsyncTask Check(object userState);

    string ProductionId { get; }
    string IAPId { get; }
    string PayPalUrl { get; }
    string RePurchaseUrl { get; }

    string Amount { get; set; }
    string OpenWebpage { get; set; }
    string UserEmail { get; set; }
    string UserName { get; set; }
    string UserPassword { get; set; }
    string UserType { get; set; }

    IOrderItem[] OrderItems { get; set; }

    string OrderNum { get; set; }
    string Phone { get; set; }
    string BuyMail { get; set; }
    string TrackHost { get; set; }
  }
}
