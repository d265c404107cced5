/*
 * Returns true when the two native-sized integers hold the same value.
 */
using global::System;
namespace A
{
	internal sealed class IntPtrEquality
	{
		internal static bool Compare(IntPtr left, nint right)
		{
			return left == right;
		}
	}
}
