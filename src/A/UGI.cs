/*
 * Shared static JMI delegate slot; null means no handler has been assigned.
 */
namespace A
{
    internal sealed class UGI
    {
        internal static JMI I;
    }
}
