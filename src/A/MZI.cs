/*
 * Shared static slot for a COM IConnectionPoint that holds null until it is assigned.
 */
using System.Runtime.InteropServices.ComTypes;
namespace A
{
    internal sealed class MZI
    {
        internal static IConnectionPoint I;
    }
}
