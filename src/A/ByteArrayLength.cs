/*
 * Returns a byte array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class ByteArrayLength
	{
		internal static nuint Length(byte[] array)
		{
			return (nuint)array.Length;
		}
	}
}
