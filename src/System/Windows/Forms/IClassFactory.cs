/*
 * Declares the class factory interface used by IInternetSession. Unlike the internal copy in
 * Syromex.AppFramework.COM, CreateInstance returns the object as a raw IntPtr, so the caller holds
 * that COM reference and must release it.
 */
using System;
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    /// <summary>
    /// Defines IClassFactory COM interface
    /// </summary>
    [ComVisible(false)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance([MarshalAs(UnmanagedType.Interface)] Object pUnkOuter,
                            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                            out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }
}
