/*
 * Returns an int array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class IntArrayLength
	{
		internal static nuint Length(int[] array)
		{
			return (nuint)array.Length;
		}
	}
}
