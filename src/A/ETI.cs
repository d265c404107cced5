/*
 * Shared static byte array slot that is null until assigned; all readers share the same array
 * reference.
 */
namespace A
{
    internal sealed class ETI
    {
        internal static byte[] I;
    }
}
