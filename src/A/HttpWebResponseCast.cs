/*
 * Casts an object to HttpWebResponse; other non-null types throw InvalidCastException.
 */
using System.Net;
namespace A
{
	internal sealed class HttpWebResponseCast
	{
		internal static HttpWebResponse Cast(object value)
		{
			return (HttpWebResponse)value;
		}
	}
}
