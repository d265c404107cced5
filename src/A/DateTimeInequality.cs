/*
 * Returns true when the two DateTime values differ in ticks.
 */
using System;
namespace A
{
	internal sealed class DateTimeInequality
	{
		internal static bool Compare(DateTime left, DateTime right)
		{
			return left != right;
		}
	}
}
