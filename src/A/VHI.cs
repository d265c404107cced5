/*
 * Allocates a string array of the given length with every slot null; a negative length throws
 * OverflowException.
 */
namespace A
{
    internal sealed class VHI
    {
        internal static string[] I(int length)
        {
            return new string[length];
        }
    }
}
