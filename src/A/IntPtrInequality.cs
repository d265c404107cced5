/*
 * Returns true when the two native-sized integers hold different values.
 */
using global::System;
namespace A
{
	internal sealed class IntPtrInequality
	{
		internal static bool Compare(IntPtr left, nint right)
		{
			return left != right;
		}
	}
}
