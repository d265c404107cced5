/*
 * Options of a purchase, looked up by int id, unlike the string ids used elsewhere, or by
 * position.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IInAppPurchaseOptionCollection : ICollection, ISyncService
	{
		IInAppPurchaseOption Find(int id);

		IInAppPurchaseOption this[int index] { get; }
	}
}
