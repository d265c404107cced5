/*
 * Shared static FileInfo slot that holds null until it is assigned.
 */
using System.IO;
namespace A
{
    internal sealed class GHI
    {
        internal static FileInfo I;
    }
}
