/*
 * Joins four strings; a null operand counts as an empty string.
 */
using global::System;
namespace A
{
	internal sealed class StringConcat4
	{
		internal static string Concat(string first, string second, string third, string fourth)
		{
			return first + second + third + fourth;
		}
	}
}
