/*
 * Returns a QPI array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class QpiArrayLength
	{
		internal static nuint Length(QPI[] array)
		{
			return (nuint)array.Length;
		}
	}
}
