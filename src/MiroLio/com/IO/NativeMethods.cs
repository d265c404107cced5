using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MiroLio.com.IO
{
	/// <summary>
	/// The kernel32 call that FileTimeSetter uses on a writable stream (Windows only).
	/// </summary>
	internal static class NativeMethods
	{
		[StructLayout(LayoutKind.Sequential)]
		internal struct FILETIME
		{
			public uint dwLowDateTime;
			public uint dwHighDateTime;

			public FILETIME(long fileTime)
			{
				dwLowDateTime = (uint)fileTime;
				dwHighDateTime = (uint)(fileTime >> 32);
			}
		}

		[DllImport("kernel32", SetLastError = true)]
		internal static extern unsafe bool SetFileTime(SafeFileHandle hFile, FILETIME* lpCreationTime, FILETIME* lpLastAccessTime, FILETIME* lpLastWriteTime);
	}
}
