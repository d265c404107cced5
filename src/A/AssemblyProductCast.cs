/*
 * Casts an object to AssemblyProductAttribute; other non-null types throw InvalidCastException.
 */
using System.Reflection;
namespace A
{
	internal sealed class AssemblyProductCast
	{
		internal static AssemblyProductAttribute Cast(object value)
		{
			return (AssemblyProductAttribute)value;
		}
	}
}
