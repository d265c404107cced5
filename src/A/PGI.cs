/*
 * Shared static HttpWebResponse slot that holds null until it is assigned.
 */
using System.Net;
namespace A
{
    internal sealed class PGI
    {
        internal static HttpWebResponse I;
    }
}
