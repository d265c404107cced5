/*
 * Shared static slot for one WXI, which holds its default until it is assigned.
 */
namespace A
{
    internal sealed class UTI
    {
        internal static WXI I;
    }
}
