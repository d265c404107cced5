/*
 * Converts an object to BNI with as, giving null on mismatch.
 */
namespace A
{
	internal sealed class BniAsCast
	{
		internal static BNI Cast(object value)
		{
			return value as BNI;
		}
	}
}
