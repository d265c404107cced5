/*
 * Returns a TPI array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class TpiArrayLength
	{
		internal static nuint Length(TPI[] array)
		{
			return (nuint)array.Length;
		}
	}
}
