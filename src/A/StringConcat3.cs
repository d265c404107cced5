/*
 * Joins three strings; a null operand counts as an empty string.
 */
namespace A
{
	internal sealed class StringConcat3
	{
		internal static string Concat(string first, string second, string third)
		{
			return first + second + third;
		}
	}
}
