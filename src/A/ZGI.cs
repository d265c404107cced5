/*
 * Shared static array of WXI that holds null until it is assigned.
 */
namespace A
{
    internal sealed class ZGI
    {
        internal static WXI[] I;
    }
}
