/*
 * Shared static WebResponse slot that holds null until it is assigned.
 */
using System.Net;
namespace A
{
    internal sealed class XGI
    {
        internal static WebResponse I;
    }
}
