/*
 * Allocates a QPI array of the given length with every slot null; a negative length throws.
 */
namespace A
{
    internal sealed class ZAI
    {
        internal static QPI[] I(int length)
        {
            return new QPI[length];
        }
    }
}
