/*
 * Shared static MemoryStream slot that holds null until it is assigned.
 */
using System.IO;
namespace A
{
    internal sealed class XZI
    {
        internal static MemoryStream I;
    }
}
