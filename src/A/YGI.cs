/*
 * Shared static slot for one PJI, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class YGI
    {
        internal static PJI I;
    }
}
