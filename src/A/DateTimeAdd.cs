/*
 * Adds a TimeSpan to a DateTime; a result outside the DateTime range throws
 * ArgumentOutOfRangeException.
 */
using System;
namespace A
{
    internal sealed class DateTimeAdd
    {
        internal static DateTime Add(DateTime time, TimeSpan offset)
        {
            return time + offset;
        }
    }
}
