/*
 * Shared static WebRequest slot that holds null until it is assigned.
 */
using System.Net;
namespace A
{
    internal sealed class SGI
    {
        internal static WebRequest I;
    }
}
