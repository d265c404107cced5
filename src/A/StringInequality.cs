/*
 * Returns true when the string contents differ, treating null as distinct from empty.
 */
namespace A
{
	internal sealed class StringInequality
	{
		internal static bool Compare(string left, string right)
		{
			return left != right;
		}
	}
}
