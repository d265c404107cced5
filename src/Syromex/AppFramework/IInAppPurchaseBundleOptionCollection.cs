/*
 * List of bundle options, looked up by position or by string id; unlike the bundle list it has no
 * ISyncService load.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
    public interface IInAppPurchaseBundleOptionCollection : ICollection
    {
        IInAppPurchaseBundleOption Find(string id);
        IInAppPurchaseBundleOption this[int index] { get; }
    }
}
