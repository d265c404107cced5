/*
 * Adds two TimeSpan values; a sum outside the TimeSpan range throws OverflowException.
 */
using System;
namespace A
{
	internal sealed class TimeSpanAdd
	{
		internal static TimeSpan Add(TimeSpan left, TimeSpan right)
		{
			return left + right;
		}
	}
}
