/*
 * Returns the RuntimeTypeHandle of NII, taken from typeof.
 */
using System;
namespace A
{
	internal sealed class NiiTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(NII).TypeHandle;
		}
	}
}
