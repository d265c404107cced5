/*
 * Shared static slot for one QJI instance, which holds its default until assigned.
 */
namespace A
{
    internal sealed class EGI
    {
        internal static QJI I;
    }
}
