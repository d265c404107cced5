/*
 * Casts an object to byte[]; other non-null types throw InvalidCastException.
 */
namespace A
{
	internal sealed class ByteArrayCast
	{
		internal static byte[] Cast(object value)
		{
			return (byte[])value;
		}
	}
}
