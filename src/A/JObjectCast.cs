using Newtonsoft.Json.Linq;
namespace A
{
    internal sealed class JObjectCast
    {
        internal static JObject Cast(object value)
        {
            // This is a hard cast: a JToken that is not a JObject, such as a JArray, throws
            // InvalidCastException.
            return (JObject)value;
        }
    }
}
