/*
 * Version list, indexed by position, found by int version code, and extended with Add.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface IUpdateVersionCollection : ICollection
	{
		IUpdateVersion this[int index] { get; }

		IUpdateVersion Find(int versionCode);

		void Add(IUpdateVersion version);
	}
}
