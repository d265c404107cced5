/*
 * Positional, read-only list of per-production update entries.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
    public interface IUpdateProductionCollection : ICollection
	{
        IUpdateProduction this[int index] { get; }
    }
}
