/*
 * Converts between DateTime values, Unix epoch seconds and date strings. The string parsers try
 * three readings in order: an integer is taken as epoch seconds, then the two exact formats, then
 * a general invariant-culture parse, and each result is turned into local time. The writers go the
 * other way, always through UTC.
 */
using System;

namespace Syromex.AppFramework.Common
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// Exact parse formats: 'Z' is not a custom format specifier, so it must appear literally,
        /// while "zz" accepts a signed hour offset.
        /// </summary>
        private static readonly string[] dtformats = { "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:sszz" };
        private const string StandartFormatString = "yyyy-MM-ddTHH:mm:ssZ";

        public const long OneHourEpoch = 3600;

        /// <summary>
        /// 60 * 60 * 24 = 86400 seconds.
        /// </summary>
        public const long OneDayEpoch = 60 * 60 * 24;

        public static DateTime DateTimeFromString(string str, DateTime defaultValue)
        {
            if (!string.IsNullOrEmpty(str))
            {
                DateTime result;
                long epoch;
                // An integer string wins over every date reading, so "3600" means one hour after
                // the epoch start, not a date.
                if (long.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out epoch))
                {
                    result = DateTimeFromEpoch(epoch);
                    return result.ToLocalTime();
                }

                // AssumeUniversal makes a value with no zone count as UTC before ToLocalTime
                // shifts it.
                if (DateTime.TryParseExact(str, dtformats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out result))
                {
                    return result.ToLocalTime();
                }
                if (DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out result))
                {
                    return result.ToLocalTime();
                }
            }
            // Null, empty or unparsable input gives back defaultValue unchanged.
            return defaultValue;
        }

        /// <summary>
        /// Same three-step order as DateTimeFromString, but with the caller's styles, and it
        /// returns false when no step matched; outValue still passes through ToLocalTime in that
        /// case.
        /// </summary>
        public static bool TryDateTimeFromString(string str, System.Globalization.DateTimeStyles styles, out DateTime outValue)
        {
            bool ok = false;
            outValue = DateTime.MinValue;
            if (!string.IsNullOrEmpty(str))
            {
                long epoch;
                if (long.TryParse(str, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out epoch))
                {
                    outValue = DateTimeFromEpoch(epoch);
                    ok = true;
                }
                else if (DateTime.TryParseExact(str, dtformats, System.Globalization.CultureInfo.InvariantCulture, styles, out outValue))
                {
                    ok = true;
                }
                else if (DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, styles, out outValue))
                {
                    ok = true;
                }

                outValue = outValue.ToLocalTime();
            }
            return ok;
        }


        /// <summary>
        /// Always writes UTC with a literal trailing Z, whatever the Kind of the input.
        /// </summary>
        public static string ToWasString(this DateTime This)
        {
            return This.ToUniversalTime().ToString(StandartFormatString, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static DateTime DateTimeFromEpoch(long epoch)
        {
            // 621355968000000000 is the tick count at the Unix epoch start and one second is
            // 10,000,000 ticks, so epoch 86400 gives exactly one day later, with Kind Utc.
            return new DateTime(epoch * 10000000L + 621355968000000000L, DateTimeKind.Utc);
        }

        public static long ToEpoch(this DateTime This)
        {
            // Integer division truncates toward zero, so sub-second parts are dropped: a time 1.5
            // s before the epoch gives -1.
            return (This.ToUniversalTime().Ticks - 621355968000000000) / 10000000L;
        }
    }
}
