/*
 * Shared static short array slot that holds null until it is assigned.
 */
namespace A
{
    internal sealed class UZI
    {
        internal static short[] I;
    }
}
