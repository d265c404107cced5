/*
 * Converts an object to UNI with as, giving null on mismatch.
 */
namespace A
{
	internal sealed class UniAsCast
	{
		internal static UNI Cast(object value)
		{
			return value as UNI;
		}
	}
}
