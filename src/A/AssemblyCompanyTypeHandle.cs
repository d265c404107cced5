/*
 * Returns the RuntimeTypeHandle of AssemblyCompanyAttribute, taken from typeof.
 */
using System;
using System.Reflection;
namespace A
{
	internal sealed class AssemblyCompanyTypeHandle
	{
		internal static RuntimeTypeHandle Get()
		{
			return typeof(AssemblyCompanyAttribute).TypeHandle;
		}
	}
}
