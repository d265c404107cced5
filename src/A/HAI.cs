/*
 * Shared static slot for one IXI value, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class HAI
    {
        internal static IXI I;
    }
}
