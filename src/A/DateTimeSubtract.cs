/*
 * Returns the TimeSpan from right to left; it is negative when left is earlier.
 */
using System;
namespace A
{
	internal sealed class DateTimeSubtract
	{
		internal static TimeSpan Subtract(DateTime left, DateTime right)
		{
			return left - right;
		}
	}
}
