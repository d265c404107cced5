/*
 * Allocates a char array of '\0' elements; negative lengths throw OverflowException.
 */
namespace A
{
    internal sealed class CharArrayFactory
    {
        internal static char[] Create(int length)
        {
            return new char[length];
        }
    }
}
