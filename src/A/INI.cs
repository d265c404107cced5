/*
 * Internal interface whose single method builds an ONI from a short type code and a slice of a
 * byte array given by offset and count.
 */
namespace A
{
	internal interface INI
	{
		ONI I(short type, byte[] data, int offset, int count);
	}
}
