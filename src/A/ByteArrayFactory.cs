/*
 * Allocates a zero-filled byte array; a negative length throws OverflowException.
 */
namespace A
{
    internal sealed class ByteArrayFactory
    {
        internal static byte[] Create(int length)
        {
            return new byte[length];
        }
    }
}
