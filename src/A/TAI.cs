/*
 * Shared static WaitHandle slot that holds null until it is assigned.
 */
using System.Threading;
namespace A
{
    internal sealed class TAI
    {
        internal static WaitHandle I;
    }
}
