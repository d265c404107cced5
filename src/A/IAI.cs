/*
 * Shared static ManualResetEvent slot; once such an event is set, it stays signaled until it is
 * reset.
 */
using System.Threading;
namespace A
{
    internal sealed class IAI
    {
        internal static ManualResetEvent I;
    }
}
