/*
 * Allocates a zero-filled uint array; a negative length throws OverflowException.
 */
namespace A
{
    internal sealed class UIntArrayFactory
    {
        internal static uint[] Create(int length)
        {
            return new uint[length];
        }
    }
}
