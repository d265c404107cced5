/*
 * Advertisings of a production, keyed by AdvertisingLocation: Find looks one up and Load fetches
 * one location asynchronously, while ISyncService.Load takes a load kind instead.
 */
using System.Collections.Generic;
using System.Collections;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IProductionAdvertisingCollection : ICollection, ISyncService
	{
        IProductionAdvertising Find(AdvertisingLocation location);

		IAsyncTask Load(AdvertisingLocation location);
		IProductionAdvertising this[int index] { get; }
	}
}
