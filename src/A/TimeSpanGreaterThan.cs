/*
 * Returns true when left is strictly longer than right.
 */
using System;
namespace A
{
	internal sealed class TimeSpanGreaterThan
	{
		internal static bool Compare(TimeSpan left, TimeSpan right)
		{
			return left > right;
		}
	}
}
