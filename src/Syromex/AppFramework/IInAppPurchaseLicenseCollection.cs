/*
 * Licenses, loaded through ISyncService and found by string id or by position.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IInAppPurchaseLicenseCollection : ICollection, ISyncService
	{
		IInAppPurchaseLicense Find(string id);

		IInAppPurchaseLicense this[int index] { get; }
	}
}
