/*
 * Converts an object to HttpWebRequest with as, giving null on mismatch.
 */
using System.Net;
namespace A
{
	internal sealed class HttpWebRequestAsCast
	{
		internal static HttpWebRequest Cast(object value)
		{
			return value as HttpWebRequest;
		}
	}
}
