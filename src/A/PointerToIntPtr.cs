/*
 * Converts an unmanaged pointer to a native-sized integer holding the same address.
 */
using global::System;
namespace A
{
	internal sealed class PointerToIntPtr
	{
		internal static unsafe nint Convert(void* value)
		{
			return (global::System.IntPtr)value;
		}
	}
}
