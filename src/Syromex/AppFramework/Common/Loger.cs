/*
 * Filters trace output by a flag-style level, which the static constructor sets to
 * LogLevel.Default and no member changes afterwards; accepted messages go to Trace.WriteLine.
 */
using System.Diagnostics;
using System;

namespace Syromex.AppFramework.Common
{
    public static class Loger
    {
        static Loger()
        {
            level = LogLevel.Default;
        }
        public static void WriteLine(string message, LogLevel level)
        {
            if (Contain(level))
            {
                Trace.WriteLine(message);
            }
        }
        public static void WriteFormat(LogLevel level, string format, params object[] args)
        {
            if (Contain(level))
            {
                Trace.WriteLine(string.Format(format, args));
            }
        }

        /// <summary>
        /// The exception overloads test differently from Contain: every bit of LogLevel.Error must
        /// be set in the current level, not just one shared bit.
        /// </summary>
        public static void Write(string message, Exception ex)
        {
            if ((LogerLevel & LogLevel.Error) == LogLevel.Error)
            {
                Trace.WriteLine(string.Format("{0} : {1}", message, ex.ToString()));
            }
        }
        public static void Write(Exception ex)
        {
            if ((LogerLevel & LogLevel.Error) == LogLevel.Error)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        public static void Write(string message, LogLevel level)
        {
            if (Contain(level))
            {
                Trace.WriteLine(message);
            }
        }
        private static LogLevel level;
        /// <summary>
        /// True when the requested level shares at least one bit with the current level, so a
        /// requested level of zero is never written.
        /// </summary>
        public static bool Contain(LogLevel level)
        {
            return (Loger.level & level) != 0;
        }
        public static LogLevel LogerLevel
        {
            get { return level; }
        }
    }
}
