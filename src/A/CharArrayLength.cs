/*
 * Returns a char array's length as nuint; a null array throws.
 */
using System;
namespace A
{
	internal sealed class CharArrayLength
	{
		internal static nuint Length(char[] array)
		{
			return (nuint)array.Length;
		}
	}
}
