/*
 * Returns the RuntimeTypeHandle of nint, which is System.IntPtr.
 */
using System;
namespace A
{
	internal sealed class IntPtrTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(nint).TypeHandle;
		}
	}
}
