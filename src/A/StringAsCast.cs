/*
 * Converts an object to string with as, giving null on mismatch.
 */
namespace A
{
	internal sealed class StringAsCast
	{
		internal static string Cast(object value)
		{
			return value as string;
		}
	}
}
