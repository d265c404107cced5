/*
 * Shared static slot for a COM IStream that holds null until it is assigned.
 */
using System.Runtime.InteropServices.ComTypes;
namespace A
{
    internal sealed class OZI
    {
        internal static IStream I;
    }
}
