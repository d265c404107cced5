/*
 * Narrows a native-sized integer to a 32-bit int with an explicit cast.
 */
using global::System;
namespace A
{
	internal sealed class IntPtrToInt
	{
		internal static int Convert(nint value)
		{
			return (int)value;
		}
	}
}
