using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// Win32 functions used by the helpers of this folder.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>
        /// Win32 FILETIME: 100-nanosecond intervals since 1601-01-01 (UTC), split in two halves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILE_TIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;

            public FILE_TIME(long fileTime)
            {
                dwLowDateTime = (uint)(fileTime & 0xFFFFFFFF);
                dwHighDateTime = (uint)(fileTime >> 32);
            }

            public long ToInt64()
            {
                return ((long)dwHighDateTime << 32) | dwLowDateTime;
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "SetFileTime", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern unsafe bool Win32SetFileTime(SafeFileHandle hFile, FILE_TIME* lpCreationTime, FILE_TIME* lpLastAccessTime, FILE_TIME* lpLastWriteTime);

        /// <summary>
        /// Sets the given times of an open file; a null pointer leaves that time unchanged.
        /// Under Mono on Unix the handle is a file descriptor, and the times are set through its
        /// /proc/self/fd path.
        /// </summary>
        public static unsafe bool SetFileTime(SafeFileHandle hFile, FILE_TIME* lpCreationTime, FILE_TIME* lpLastAccessTime, FILE_TIME* lpLastWriteTime)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return Win32SetFileTime(hFile, lpCreationTime, lpLastAccessTime, lpLastWriteTime);
            }

            string path = "/proc/self/fd/" + hFile.DangerousGetHandle().ToInt64();
            if (lpCreationTime != null)
            {
                File.SetCreationTimeUtc(path, DateTime.FromFileTimeUtc(lpCreationTime->ToInt64()));
            }
            if (lpLastAccessTime != null)
            {
                File.SetLastAccessTimeUtc(path, DateTime.FromFileTimeUtc(lpLastAccessTime->ToInt64()));
            }
            if (lpLastWriteTime != null)
            {
                File.SetLastWriteTimeUtc(path, DateTime.FromFileTimeUtc(lpLastWriteTime->ToInt64()));
            }
            return true;
        }
    }
}
