/*
 * Compares two DateTime values by ticks, ignoring DateTimeKind, for equality.
 */
using System;
namespace A
{
	internal sealed class DateTimeEquality
	{
		internal static bool Compare(DateTime left, DateTime right)
		{
			return left == right;
		}
	}
}
