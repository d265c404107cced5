/*
 * Converts an object to IOException with as, giving null on mismatch.
 */
using System.IO;
namespace A
{
	internal sealed class IOExceptionAsCast
	{
		internal static IOException Cast(object value)
		{
			return value as IOException;
		}
	}
}
