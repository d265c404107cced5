#define TRACE
using System;
using System.Diagnostics;
using A;

namespace renmeRen
{
    /// <summary>
    /// Utility to provide easy use of tracedata.
    /// </summary>
    public static class TraceUtil
    {
        static QSI traceLevel = QSI.Default;

        /// <summary>
        /// Trace string in specified level.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="level"></param>
        static public void Write(string str, QSI level)
        {
            if (TraceUtil.IsEnabled(level)) Trace.WriteLine(str);
        }
        /// <summary>
        /// Trace formatted string in specified level.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        static public void Write(QSI level, string format, params object[] args)
        {
            if (TraceUtil.IsEnabled(level)) Trace.WriteLine(string.Format(format, args));
        }
        /// <summary>
        /// Trace exception message in a specified prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="exp"></param>
        static public void Write(string prefix, Exception exp)
        {
                if ((TraceUtil.Level & QSI.Verbose) == QSI.Verbose)
                {
                    Trace.WriteLine(string.Format("{0}:{1}", prefix, exp.ToString()));
                    return;
                }
                return;

        }
        /// <summary>
        /// Dump exception's message in full.
        /// </summary>
        /// <param name="exp"></param>
        static public void Write(Exception exp)
        {
            if ((TraceUtil.Level & QSI.Verbose) == QSI.Verbose)
            {
                Trace.WriteLine(exp.ToString());
            }
        }

        static public void WriteLine(string str, QSI level)
        {
            if (TraceUtil.IsEnabled(level))
            {
                Trace.WriteLine(str);
            }
        }

        static public bool IsEnabled(QSI level)
        {
            return ((TraceUtil.traceLevel & level) != 0);
        }

        static public QSI Level
        {
            get { return TraceUtil.traceLevel; }
        }
    }
}
