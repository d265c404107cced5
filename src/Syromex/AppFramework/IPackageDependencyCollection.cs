/*
 * Dependencies of a package, found by id alone, by id with an executable path, or by position.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IPackageDependencyCollection : ICollection
	{
		IPackageDependency Find(string id);
        IPackageDependency Get(string id, string executablePath);

		IPackageDependency this[int index] { get; }
	}
}
