using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// The ole32/oleaut32 calls of the COM server and client helpers. They need Windows; under Mono
    /// on Linux a call throws DllNotFoundException.
    /// </summary>
    internal static class COMNative
    {
        /// <summary>
        /// The class does not support aggregation (a non-null outer object was given).
        /// </summary>
        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        /// <summary>
        /// BIND_OPTS3, the bind options of CoGetObject; cbStruct must hold its size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BIND_OPTS3
        {
            public int cbStruct;
            public int grfFlags;
            public int grfMode;
            public int dwTickCountDeadline;
            public int dwTrackFlags;
            public int dwClassContext;
            public int locale;
            public IntPtr pServerInfo;
            public IntPtr hwnd;
        }

        /// <summary>
        /// Registers a class object so other processes can create the class; returns the cookie for
        /// CoRevokeClassObject. A failing HRESULT throws.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        public static extern int CoRegisterClassObject(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
            CLSCTX dwClsContext,
            REGCLS flags);

        [DllImport("ole32.dll")]
        public static extern int CoRevokeClassObject(int dwRegister);

        [DllImport("ole32.dll")]
        public static extern int CoLockObjectExternal(
            [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
            [MarshalAs(UnmanagedType.Bool)] bool fLock,
            [MarshalAs(UnmanagedType.Bool)] bool fLastUnlockReleases);

        /// <summary>
        /// Creates an instance of a class and returns the requested interface. A failing HRESULT
        /// throws.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoCreateInstance(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
            CLSCTX dwClsContext,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        public static extern int CoGetObject(
            string pszName,
            [In] ref BIND_OPTS3 pBindOptions,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [DllImport("oleaut32.dll")]
        public static extern int GetActiveObject(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            IntPtr pvReserved,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

        /// <summary>
        /// Adds an object to the Running Object Table; returns the cookie for RevokeActiveObject.
        /// A failing HRESULT throws.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        public static extern int RegisterActiveObject(
            [MarshalAs(UnmanagedType.IUnknown)] object punk,
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            ActiveObjectFlags dwFlags);

        [DllImport("oleaut32.dll")]
        public static extern int RevokeActiveObject(int dwRegister, IntPtr pvReserved);

        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(
            IntPtr pSecDesc,
            int cAuthSvc,
            IntPtr asAuthSvc,
            IntPtr pReserved1,
            RpcAuthnLevel dwAuthnLevel,
            RpcImpLevel dwImpLevel,
            IntPtr pAuthList,
            EOAC dwCapabilities,
            IntPtr pReserved3);
    }
}
