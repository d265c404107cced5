using System;

namespace Syromex.AppFramework.Common
{
	/// <summary> LogLevel Constants.</summary>
	[Flags]
    public enum LogLevel : int
    {
		/// <summary>Logging is disabled.</summary>
		None = 0,

		/// <summary>Trace-level logging.</summary>
		Trace = 0x1,

		/// <summary>Debug-level logging.</summary>
		Debug = 0x2,

		/// <summary>Info-level logging.</summary>
		Info = 0x4,

		/// <summary>Warn-level logging.</summary>
		Warn = 0x8,

		/// <summary>Error-level logging.</summary>
		Error = 0x10,

		/// <summary>Default Logging Level.</summary>
		Default = 0x10 | 0x1,

		/// <summary>Logging enabled for all messages.</summary>
		All = Trace | Debug | Info | Warn | Error
    }
}
