/*
 * Shared static string slot that holds null until it is assigned.
 */
namespace A
{
    internal sealed class CAI
    {
        internal static string I;
    }
}
