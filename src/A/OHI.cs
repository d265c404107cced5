/*
 * Shared static slot for one QII value, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class OHI
    {
        internal static QII I;
    }
}
