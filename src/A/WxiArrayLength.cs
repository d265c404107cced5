/*
 * Returns a WXI array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class WxiArrayLength
	{
		internal static nuint Length(WXI[] array)
		{
			return (nuint)array.Length;
		}
	}
}
