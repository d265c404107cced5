/*
 * Oldest update-service COM interface, bound to coclass CoUpdateServicesOld, with a single Exec
 * that starts a process for a caller pid and returns its id and handle. IUpdateServicesOld2 builds
 * on it.
 */
using System;
using Syromex.AppFramework.COM;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework
{
    [ComImport,
    Guid("DFAA2979-8E10-4B35-A802-1E2E9AAF4B95"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [CoClass(typeof(CoUpdateServicesOld))]
    public interface IUpdateServicesOld : IComObjectAlive
    {
        bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory,
            int showCmd, bool elevation,
            out int procId, [MarshalAs(UnmanagedType.SysInt)] out IntPtr targetHandle);
    }
}
