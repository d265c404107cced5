/*
 * Returns a Delegate array's length as nuint; a null array throws.
 */
using System;
namespace A
{
	internal sealed class DelegateArrayLength
	{
		internal static nuint Length(Delegate[] array)
		{
			return (nuint)array.Length;
		}
	}
}
