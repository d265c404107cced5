/*
 * Converts an object to HttpWebResponse with as, giving null on mismatch.
 */
using System.Net;
namespace A
{
	internal sealed class HttpWebResponseAsCast
	{
		internal static HttpWebResponse Cast(object value)
		{
			return value as HttpWebResponse;
		}
	}
}
