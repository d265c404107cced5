/*
 * Positional, read-only list of update install logs, with Refresh to reload them.
 */
using System.Collections.Generic;
using System.Collections;
using Syromex.AppFramework.Remoting;

namespace Syromex.AppFramework
{
    public interface IUpdateInstallLogCollection : ICollection
    {
        void Refresh();
        IUpdateInstallLog this[int index] { get; }
    }
}
