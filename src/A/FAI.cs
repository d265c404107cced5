/*
 * Shared static slot for a single QPI, which holds its default until assigned.
 */
namespace A
{
    internal sealed class FAI
    {
        internal static QPI I;
    }
}
