/*
 * Allocates a char array of the given length with every element set to '\0'; a length of 0 gives
 * an empty array.
 */
namespace A
{
    internal sealed class VTI
    {
        internal static char[] I(int length)
        {
            return new char[length];
        }
    }
}
