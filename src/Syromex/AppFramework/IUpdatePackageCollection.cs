/*
 * Positional, read-only list of update packages.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
    public interface IUpdatePackageCollection : ICollection
	{
        IUpdatePackage this[int index] { get; }
    }
}
