/*
 * Shared static slot for one ONI, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class NZI
    {
        internal static ONI I;
    }
}
