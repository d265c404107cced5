/*
 * Converts an object to IDisposable with as, giving null when it does not implement it.
 */
using System;
namespace A
{
	internal sealed class DisposableAsCast
	{
		internal static IDisposable Cast(object value)
		{
			return value as IDisposable;
		}
	}
}
