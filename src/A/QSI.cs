using System;
namespace A
{
	/// <summary>
	/// Default equals 17, which is Verbose and Error together, and All equals 31, which is every
	/// bit from Verbose through Error, so HasFlag(Default) is true only when both bits are set.
	/// </summary>
	[Flags]
	public enum QSI
	{
		None = 0,
		Verbose = 1,
		Debug = 2,
		Info = 4,
		Warn = 8,
		Error = 16,
		Default = 17,
		All = 31
	}
}
