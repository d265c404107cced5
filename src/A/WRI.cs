/*
 * Declares kernel32 calls to wait on a handle, terminate a process and read its exit code.
 * SetLastError lets failures be read through Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace A
{
    internal sealed class WRI
    {
        [DllImport("kernel32", EntryPoint = "WaitForSingleObject", SetLastError = true)]
        internal static extern int DL(nint handle, int milliseconds);

        [DllImport("kernel32", EntryPoint = "TerminateProcess", SetLastError = true)]
        internal static extern bool Z(nint process, int exitCode);

        [DllImport("kernel32", EntryPoint = "GetExitCodeProcess", SetLastError = true)]
        internal static extern bool I(nint process, out int exitCode);
    }
}
