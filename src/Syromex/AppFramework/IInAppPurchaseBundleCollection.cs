/*
 * Bundles of an in-app purchase, indexed by position or found by string id, and loaded through
 * ISyncService.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
    public interface IInAppPurchaseBundleCollection : ICollection, ISyncService
    {
        IInAppPurchaseBundle Find(string id);
        IInAppPurchaseBundle this[int index] { get; }
    }
}
