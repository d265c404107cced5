/*
 * Returns the RuntimeTypeHandle of XII, taken from typeof.
 */
using System;
namespace A
{
	internal sealed class XiiTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(XII).TypeHandle;
		}
	}
}
