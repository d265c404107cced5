/*
 * Shared static object slot that is null until assigned, so readers must cast what it holds.
 */
namespace A
{
    internal sealed class JAI
    {
        internal static object I;
    }
}
