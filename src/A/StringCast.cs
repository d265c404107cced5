/*
 * Casts an object to string; other non-null types throw InvalidCastException.
 */
namespace A
{
	internal sealed class StringCast
	{
		internal static string Cast(object value)
		{
			return (string)value;
		}
	}
}
