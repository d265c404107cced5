// IInternet.cs
//
// Defines .NET interface equivalents for the internet interfaces of Urlmon.h
// for MSHTML hosting.


using System;
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
    /// <summary>
    /// With InterfaceIsIUnknown, each method maps to a vtable slot after the IUnknown methods, in
    /// declaration order. Reordering, inserting or removing members here shifts every later slot
    /// and calls the wrong native method. The Guid must equal the native interface ID, or casts
    /// made through QueryInterface fail.
    /// </summary>
    [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("79eac9e7-baf9-11ce-8c82-00aa004ba90b")]
        public interface IInternetSession
    {
        /// <summary>
        /// None of these methods has PreserveSig, so interop throws an exception on a failing
        /// HRESULT. Guid parameters marked LPStruct go out as a pointer to the GUID, which matches
        /// a by-reference CLSID in native code.
        /// </summary>
        void RegisterNameSpace(
            [MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol,
            int cPatterns,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppwzPatterns, int dwReserved);

        void UnregisterNameSpace(IClassFactory pCF, [MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol);

        void RegisterMimeFilter(
            [MarshalAs(UnmanagedType.Interface)] IClassFactory pCF,
            [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzType);

        void UnregisterMimeFilter(IClassFactory pCF, [MarshalAs(UnmanagedType.LPWStr)] string pwzType);

        /// <summary>
        /// pBC is a raw pointer, so the caller owns that bind context and its reference count for
        /// the whole call. One call returns both a plain object and the protocol interface.
        /// </summary>
        void CreateBinding(IntPtr /* Ptr to IBindCtx */ pBC,
            [MarshalAs(UnmanagedType.LPWStr)] string szUrl,
            [MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
            [MarshalAs(UnmanagedType.Interface)] out object ppUnk,
            [MarshalAs(UnmanagedType.Interface)] out IInternetProtocol ppOInetProt,
            int dwOption);

		/// <summary>
		/// Both options pass through an unmanaged buffer that the caller allocates and keeps alive
		/// during the call; the marshaller neither copies nor frees it.
		/// </summary>
		void SetSessionOption(int dwOption, IntPtr pBuffer, int dwBufferLength, int dwReserved);
        void GetSessionOption(int dwOption, IntPtr pBuffer, out int pdwBufferLength, int dwReserved);
    }

    [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("79eac9e3-baf9-11ce-8c82-00aa004ba90b")]
        public interface IInternetProtocolRoot
    {
        /// <summary>
        /// The protocol reports back through the sink. If the sink gets Switch, the caller later
        /// passes that same pProtocolData to Continue on its own thread.
        /// </summary>
        void Start([MarshalAs(UnmanagedType.LPWStr)] string szUrl,
            [MarshalAs(UnmanagedType.Interface)] IInternetProtocolSink pOIProtSink,
            IntPtr pOIBindInfo,
            PIFlags grfPI,
            IntPtr dwReserved);

        void Continue(IntPtr pProtocolData);
        void Abort(int hrReason,
            int dwOptions);

        void Terminate(int dwOptions);
        void Suspend();
        void Resume();
    }

    [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("79eac9ec-baf9-11ce-8c82-00aa004ba90b")]
        public interface IInternetProtocolInfo
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check it.
        /// SizeParamIndex counts parameters from zero (pwzUrl 0, ParseAction 1, dwParseFlags 2,
        /// pwzResult 3), so index 4 is cchResult. The marshaller copies back that many chars.
        /// </summary>
        [PreserveSig]
        int ParseUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzUrl, ParseAction ParseAction,
            int dwParseFlags,
             [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 4), Out] char[] pwzResult,
            int cchResult, out int pcchResult, int dwReserved);

        /// <summary>
        /// Counting from zero here too (pwzBaseUrl 0, pwzRelativeUrl 1, dwCombineFlags 2, pwzResult
        /// 3), index 4 again lands on cchResult.
        /// </summary>
        [PreserveSig]
        int CombineUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzBaseUrl, [MarshalAs(UnmanagedType.LPWStr)] string pwzRelativeUrl, int dwCombineFlags, 
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 4), Out] char[] pwzResult, 
        int cchResult, out int pcchResult, int dwReserved);

        [PreserveSig]
        int CompareUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzUrl1, [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl2, 
            int dwCompareFlags);

        /// <summary>
        /// The result is written into the caller's raw buffer of cbBuffer bytes, and pcbBuf reports
        /// a byte count.
        /// </summary>
        [PreserveSig]
        int QueryInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl, QueryOption OueryOption, int dwQueryFlags,
            IntPtr pBuffer, int cbBuffer, out int pcbBuf, int dwReserved);
    }

    [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("79EAC9E5-BAF9-11CE-8C82-00AA004BA90B")]
        public interface IInternetProtocolSink
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from the sink is thrown back into the managed
        /// caller.
        /// </summary>
        void Switch(IntPtr pProtocolData);
        void ReportProgress(int ulStatusCode,
            [MarshalAs(UnmanagedType.LPWStr)] string szStatusText);

        void ReportData(BSCF grfBSCF, int ulProgress, int ulProgressMax);

        void ReportResult(int hrResult, int dwError,
            [MarshalAs(UnmanagedType.LPWStr)] string szResult);
    }

    /// <summary>
    /// COM interop does not merge inherited interface slots into a derived interface, so the base
    /// methods are declared again with new ahead of Read.
    /// </summary>
    [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("79EAC9E4-BAF9-11CE-8C82-00AA004BA90B")]
        public interface IInternetProtocol : IInternetProtocolRoot
    {
        // IInternetProtocolRoot methods, repeated to keep the vtable slot order.
        new void Start([MarshalAs(UnmanagedType.LPWStr)] string szUrl,
            [MarshalAs(UnmanagedType.Interface)] IInternetProtocolSink pOIProtSink,
            IntPtr pOIBindInfo,
            PIFlags grfPI,
            IntPtr dwReserved);
        new void Continue(IntPtr pProtocolData);
        new void Abort(int hrReason,
            int dwOptions);
        new void Terminate(int dwOptions);
        new void Suspend();
        new void Resume();

        /// <summary>
        /// PreserveSig lets non-error codes such as S_FALSE, and E_PENDING, come back as an int.
        /// Without it they would be dropped or thrown.
        /// </summary>
        [PreserveSig]
        int Read(IntPtr pv, uint cb, out uint pcbRead);

        /// <summary>
        /// dlibMove is signed so that it can move backwards, while the new position comes back
        /// unsigned.
        /// </summary>
        void Seek(long dlibMove, int dwOrigin, out ulong plibNewPosition);
        void LockRequest(int dwOptions);
        void UnlockRequest();
    }

    /// <summary>
    /// Each value equals the number in its name, written in hex; for example, IE10 = 0x000A = 10.
    /// IEMAX is an alias, so it compares equal to IE12.
    /// </summary>
    public enum IEVersionCode
    {
        IE3 = 0x0003,
        IE4 = 0x0004,
        IE5 = 0x0005,
        IE7 = 0x0007,
        IE8 = 0x0008,
        IE9 = 0x0009,
        IE10 = 0x000A,
        IE11 = 0x000B,
        IE12 = 0x000C,
        IEMAX = IE12
    }

    /// <summary>
    /// [Flags] with a uint base lets these bits be ORed into the grfPI argument of Start. Only the
    /// bit values matter, not the order of declaration: LoadAppDirect (0x4000) sits after
    /// NoMimeHandler (0x8000).
    /// </summary>
    [Flags]
    public enum PIFlags : uint
    {
        ParseUrl = 0x00000001,
        FilterMode = 0x00000002,
        ForceAsync = 0x00000004,
        UseWorkerThread = 0x00000008,
        MimeVerification = 0x00000010,
        ClsidLookup = 0x00000020,
        DataProgress = 0x00000040,
        Synchronous = 0x00000080,
        ApartmentThreaded = 0x00000100,
        ClassInstall = 0x00000200,
        PassonBindctx = 0x00002000,
        NoMimeHandler = 0x00008000,
        LoadAppDirect = 0x00004000,
        PdForceSwitch = 0x00010000,
        PreferDefaultHandler = 0x00020000
    }
}
