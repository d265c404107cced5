/*
 * Joins two strings; a null operand counts as an empty string.
 */
namespace A
{
	internal sealed class StringConcat2
	{
		internal static string Concat(string first, string second)
		{
			return first + second;
		}
	}
}
