/*
 * Hard-casts an object to the KXI delegate type, so other types throw, while null passes through
 * unchanged.
 */
namespace A
{
    internal sealed class YHI
    {
        internal static KXI I(object value)
        {
            return (KXI)value;
        }
    }
}
