/*
 * In-app purchases of a production, with Get and Find by string id, positional indexing, and a
 * load from a local file.
 */
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IInAppPurchaseCollection : ICollection, ISyncService
	{
		IInAppPurchase Get(string id);
		IInAppPurchase Find(string id);
		IInAppPurchase this[int index] { get; }
		void LoadFormLocalFile();
	}
}
