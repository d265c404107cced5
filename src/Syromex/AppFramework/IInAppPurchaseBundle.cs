/*
 * A bundle: an id-bearing item whose Items hold the options it groups.
 */
namespace Syromex.AppFramework
{
    public interface IInAppPurchaseBundle : INamespaceIdInfo
    {
        IInAppPurchaseBundleOptionCollection Items { get; }
    }
}
