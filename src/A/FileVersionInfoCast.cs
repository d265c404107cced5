/*
 * Casts an object to FileVersionInfo; other non-null types throw InvalidCastException.
 */
using global::System.Diagnostics;
namespace A
{
	internal sealed class FileVersionInfoCast
	{
		internal static global::System.Diagnostics.FileVersionInfo Cast(object value)
		{
			return (global::System.Diagnostics.FileVersionInfo)value;
		}
	}
}
