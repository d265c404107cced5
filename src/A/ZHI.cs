/*
 * Shared static DirectoryInfo slot that holds null until it is assigned.
 */
using System.IO;
namespace A
{
    internal sealed class ZHI
    {
        internal static DirectoryInfo I;
    }
}
