/*
 * Returns an object array's length as nuint; a null array throws.
 */
namespace A
{
	internal sealed class ObjectArrayLength
	{
		internal static nuint Length(object[] array)
		{
			return (nuint)array.Length;
		}
	}
}
