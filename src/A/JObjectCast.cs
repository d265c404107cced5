using Newtonsoft.Json.Linq;
namespace A
{
    internal sealed class JObjectCast
    {
        internal static JObject Cast(object value)
        {
            // A JToken that is not a JObject, such as a JArray, gives null.
            return value as JObject;
        }
    }
}
