/*
 * Allocates a WXI array, with each element starting as default(WXI).
 */
namespace A
{
	internal sealed class WxiArrayFactory
	{
		internal static WXI[] Create(int length)
		{
			return new WXI[length];
		}
	}
}
