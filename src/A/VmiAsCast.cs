/*
 * Converts an object to VMI with as, giving null on mismatch.
 */
namespace A
{
	internal sealed class VmiAsCast
	{
		internal static VMI Cast(object value)
		{
			return value as VMI;
		}
	}
}
