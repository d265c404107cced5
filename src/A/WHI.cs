/*
 * Shared static slot for one MNI value, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class WHI
    {
        internal static MNI I;
    }
}
