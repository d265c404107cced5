/*
 * Shared static array of QPI that is null until assigned; ZAI.I allocates arrays of this element
 * type.
 */
namespace A
{
    internal sealed class GAI
    {
        internal static QPI[] I;
    }
}
