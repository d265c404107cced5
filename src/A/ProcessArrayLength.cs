/*
 * Returns a Process array's length as nuint; a null array throws.
 */
using System.Diagnostics;
namespace A
{
	internal sealed class ProcessArrayLength
	{
		internal static nuint Length(Process[] array)
		{
			return (nuint)array.Length;
		}
	}
}
