/*
 * Casts an object to WXI; other non-null types throw InvalidCastException.
 */
namespace A
{
	internal sealed class WxiCast
	{
		internal static WXI Cast(object value)
		{
			return (WXI)value;
		}
	}
}
