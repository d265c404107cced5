/*
 * Casts an object to NPI; other non-null types throw InvalidCastException.
 */
namespace A
{
	internal sealed class NpiCast
	{
		internal static NPI Cast(object value)
		{
			return (NPI)value;
		}
	}
}
