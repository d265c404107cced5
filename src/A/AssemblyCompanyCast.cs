/*
 * Casts an object to AssemblyCompanyAttribute; other non-null types throw InvalidCastException.
 */
using System.Reflection;
namespace A
{
	internal sealed class AssemblyCompanyCast
	{
		internal static AssemblyCompanyAttribute Cast(object value)
		{
			return (AssemblyCompanyAttribute)value;
		}
	}
}
