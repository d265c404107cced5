/*
 * Packages of a production, found by id alone or by id with an executable path, indexed by
 * position, and filled by LoadFromXml.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IProductionPackageCollection : ICollection
	{
        IProductionPackage Find(string id);
        IProductionPackage Get(string id, string executablePath);

		IProductionPackage this[int index] { get; }

        void LoadFromXml();
	}
}
