/*
 * Compares string contents ordinally; two nulls are equal.
 */
namespace A
{
	internal sealed class StringEquality
	{
		internal static bool Compare(string left, string right)
		{
			return left == right;
		}
	}
}
