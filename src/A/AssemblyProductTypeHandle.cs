/*
 * Returns the RuntimeTypeHandle of AssemblyProductAttribute, taken from typeof.
 */
using System;
using System.Reflection;
namespace A
{
	internal sealed class AssemblyProductTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(AssemblyProductAttribute).TypeHandle;
		}
	}
}
