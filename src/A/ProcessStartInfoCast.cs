/*
 * Casts an object to ProcessStartInfo; other non-null types throw InvalidCastException.
 */
using System.Diagnostics;
namespace A
{
	internal sealed class ProcessStartInfoCast
	{
		internal static ProcessStartInfo Cast(object value)
		{
			return (ProcessStartInfo)value;
		}
	}
}
