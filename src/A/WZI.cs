/*
 * Shared static HttpWebRequest slot; UHI.I casts objects to this same type.
 */
using System.Net;
namespace A
{
    internal sealed class WZI
    {
        internal static HttpWebRequest I;
    }
}
