/*
 * Hard-casts an object to JObject, so other types throw InvalidCastException, while null stays
 * null.
 */
using Newtonsoft.Json.Linq;
namespace A
{
    internal sealed class VZI
    {
        internal static JObject I(object value)
        {
            return (JObject)value;
        }
    }
}
