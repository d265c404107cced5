/*
 * Uses an 'as' cast, so it returns null for any input that is not a TPI instead of throwing.
 */
namespace A
{
    internal sealed class YAI
    {
        internal static TPI I(object value)
        {
            return value as TPI;
        }
    }
}
