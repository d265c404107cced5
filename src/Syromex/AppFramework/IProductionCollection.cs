/*
 * Known productions, found by string id or position, removable, loaded through ISyncService, and
 * raising ProductionAdded and ProductionRemoved.
 */
using System.Collections.Generic;
using System.Collections;
using Syromex.AppFramework.Remoting;

namespace Syromex.AppFramework
{
	public interface IProductionCollection : ICollection, ISyncService, IProductionManagerEvents
	{
		IProduction Find(string id);

		void Remove(IProduction item);

		IProduction this[int index] { get; }
	}
}
