/*
 * COM interfaces of an update service that starts processes on behalf of a caller pid, optionally
 * elevated and waited on, and can kill them. IUpdateServices is the current dual interface bound
 * to coclass CoUpdateServices. IUpdateServicesOld2 and IUpdateServicesOld3 extend the older chain,
 * each adding Exec forms of its own.
 */
using System;
using Syromex.AppFramework.COM;
using System.Runtime.InteropServices;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    /// <summary>
    /// The Guid fixes the COM interface id; with a dual interface, changing it or the member order
    /// breaks binary clients.
    /// </summary>
    [ComImport,
    Guid("91E5A4AF-FD3D-4E06-9E75-1E870A131E6E"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [CoClass(typeof(CoUpdateServices))]
    public interface IUpdateServices : IComObjectAlive, IDisposable
    {
        /// <summary>
        /// Three Exec overloads: the basic form returns the process id and handle, and the others
        /// add a wait mode and exit code, one of them also an environment variables string.
        /// </summary>
        bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory,
            int showCmd, bool elevation,
            out int procId, [MarshalAs(UnmanagedType.SysInt)] out IntPtr targetHandle);
        bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory, string environmentVariables,
            int showCmd, bool elevation, ExecWait wait,
            out int procId, out IntPtr targetHandle, out int exitCode);
        bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory,
            int showCmd, bool elevation, ExecWait wait,
            out int procId, [MarshalAs(UnmanagedType.SysInt)] out IntPtr targetHandle, out int exitCode);
        void Kill(int pid);
    }

    /// <summary>
    /// Legacy chain: Old2 adds a waiting Exec and Kill on top of IUpdateServicesOld.
    /// </summary>
    [ComImport,
    Guid("980A4904-C048-4A31-917D-3E3EADB0B0A1"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUpdateServicesOld2 : IUpdateServicesOld
    {
        new bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory,
            int showCmd, bool elevation, ExecWait wait,
            out int procId, [MarshalAs(UnmanagedType.SysInt)] out IntPtr targetHandle, out int exitCode);
        void Kill(int pid);
    }

    [ComImport,
    Guid("1290E83F-C5E9-4E09-9001-58D4F843C787"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IUpdateServicesOld3 : IUpdateServicesOld2
    {
        /// <summary>
        /// Same signature as the environment-variables overload in IUpdateServices, kept on its own
        /// interface id.
        /// </summary>
        bool Exec(
            int callerPid,
            string fileName, string arguments, string workingDirectory, string environmentVariables,
            int showCmd, bool elevation, ExecWait wait,
            out int procId, out IntPtr targetHandle, out int exitCode);
    }
}
