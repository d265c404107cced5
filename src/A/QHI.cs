/*
 * Shared static slot for one XSI value, which holds its default until it is assigned.
 */
using System.Runtime.CompilerServices;
namespace A
{
    internal sealed class QHI
    {
        internal static XSI I;
    }
}
