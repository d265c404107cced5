/*
 * Returns true when left is the same as or earlier than right, by ticks.
 */
using System;
namespace A
{
	internal sealed class DateTimeLessOrEqual
	{
		internal static bool Compare(DateTime left, DateTime right)
		{
			return left <= right;
		}
	}
}
