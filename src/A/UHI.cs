/*
 * Hard-casts an object to HttpWebRequest, which throws InvalidCastException for other types, while
 * null passes through as null.
 */
using System.Net;
namespace A
{
    internal sealed class UHI
    {
        internal static HttpWebRequest I(object value)
        {
            return (HttpWebRequest)value;
        }
    }
}
