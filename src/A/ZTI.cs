/*
 * Allocates a zero-filled byte array of the given length; a negative length throws
 * OverflowException.
 */
namespace A
{
    internal sealed class ZTI
    {
        internal static byte[] I(int length)
        {
            return new byte[length];
        }
    }
}
