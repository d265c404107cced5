/*
 * Returns the RuntimeTypeHandle of IPI, taken from typeof.
 */
using System;
namespace A
{
	internal sealed class IpiTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(IPI).TypeHandle;
		}
	}
}
