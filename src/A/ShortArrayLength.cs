/*
 * Returns a short array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class ShortArrayLength
	{
		internal static nuint Length(short[] array)
		{
			return (nuint)array.Length;
		}
	}
}
