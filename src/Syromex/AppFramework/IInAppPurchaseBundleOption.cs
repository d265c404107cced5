/*
 * A purchase option that also refers to its bundle and carries id info for its purchase.
 */
namespace Syromex.AppFramework
{
    public interface IInAppPurchaseBundleOption : IInAppPurchaseOption
    {
        IInAppPurchaseBundle Bundle { get; }
        INamespaceIdInfo IAPInfo { get; }
    }
}
