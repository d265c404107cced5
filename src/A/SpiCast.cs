/*
 * Casts an object to SPI; other non-null types throw InvalidCastException.
 */
namespace A
{
	internal sealed class SpiCast
	{
		internal static SPI Cast(object value)
		{
			return (SPI)value;
		}
	}
}
