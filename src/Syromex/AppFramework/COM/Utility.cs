/*
 * Declares the native COM types used to register and activate class objects. These are flag enums
 * for registration, security initialization and storage modes, a hand-built IUnknown layout whose
 * vtable slots are delegates, and the IClassFactory interface. IUnknownStruct holds the vtable
 * pointer, which can be marshalled into IUnknownVtbl so QueryInterface, AddRef and Release are
 * called directly.
 */
using System;
using System.Reflection.Emit;

namespace Syromex.AppFramework.COM
{
    using System.Runtime.InteropServices;

    internal enum ActiveObjectFlags
    {
        /// <summary>This is a strong object.</summary>
        Strong = 0,
        /// <summary>This is a weak object.</summary>
        Weak = 1
    }

    /// <summary>
    /// Mirrors the start of a COM object in memory: its first and only field is the pointer to the
    /// vtable.
    /// </summary>
    internal struct IUnknownStruct
    {
        public IntPtr pvtbl;
    }

    /// <summary>
    /// Sequential layout keeps the three delegate fields in IUnknown slot order, QueryInterface
    /// then AddRef then Release; reordering them would call the wrong native method.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IUnknownVtbl
    {
        public ComQueryInterface QueryInterface;
        public ComMethod AddRef;
        public ComMethod Release;

        /// <summary>
        /// Marshalling riid as LPStruct passes native code a pointer to the GUID, which is how
        /// QueryInterface receives its IID.
        /// </summary>
        public delegate Int32 ComQueryInterface(
            IntPtr This,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out IntPtr ppvObject);

        public delegate Int32 ComMethod(IntPtr This);
    }

    /// <summary>
    /// SINGLEUSE is zero, so it applies whenever no other use bit is set; the remaining members are
    /// single bits combined by OR.
    /// </summary>
    [Flags]
    internal enum REGCLS : uint
    {
        SINGLEUSE = 0, // class object only generates one instance
        MULTIPLEUSE = 1, // same class object genereates multiple inst.
        MULTI_SEPARATE = 2, // multiple use, but separate control over each context.
        SUSPENDED = 4, // register it as suspended, will be activated later.
        SURROGATE = 8 // must be in combination with MULTIPLEUSE or SINGLEUSE
    }

    /// <summary>
    /// Declared out of numeric order; every member other than None is a distinct single bit, so
    /// values can be ORed together.
    /// </summary>
    internal enum EOAC
    {
        None = 0,
        MutualAuth = 0x1,
        StaticCloaking = 0x20,
        DynamicCloaking = 0x40,
        AnyAuthority = 0x80,
        MakeFullsic = 0x100,
        Default = 0x800,
        SecureRefs = 0x2,
        AccessControl = 0x4,
        AppId = 0x8,
        Dynamic = 0x10,
        RequireFullsic = 0x200,
        AutoImpersonate = 0x400,
        NoCustomMarshal = 0x2000,
        DisableAAA = 0x1000 // Disable Activate-As-Activator for the executable.
    }

    /// <summary>
    /// Levels rise in strength from None to PktPrivacy, and Default (0) leaves the choice to COM.
    /// </summary>
    internal enum RpcAuthnLevel
    {
        Default = 0,
        None = 1,
        Connect = 2,
        Call = 3,
        Pkt = 4,
        PktIntegrity = 5,
        PktPrivacy = 6
    }

    internal enum RpcImpLevel
    {
        Default = 0,
        Anonymous = 1,
        Identify = 2,
        Impersonate = 3,
        Delegate = 4
    }

    /// <summary>
    /// READ is zero, so a mode that sets neither WRITE nor READWRITE opens read-only.
    /// </summary>
    internal enum STGM
    {
        READ = 0x00000000,
        WRITE = 0x00000001,
        READWRITE = 0x00000002
    }


    [Serializable]
    public enum CustomQueryInterfaceMode
    {
        Ignore = 0,
        Allow = 1
    }

    [ComVisible(false)]
    [Serializable]
    public enum CustomQueryInterfaceResult
    {
        Handled = 0,
        NotHandled = 1,
        Failed = 2
    }
}
namespace Syromex.AppFramework.COM
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines IClassFactory COM interface
    /// </summary>
    [ComVisible(false)]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000001-0000-0000-C000-000000000046")]
    internal interface IClassFactory
    {
        /// <summary>
        /// On success ppvObject receives the new instance for riid as a managed object; the HRESULT
        /// is returned rather than thrown.
        /// </summary>
        [PreserveSig]
        int CreateInstance([MarshalAs(UnmanagedType.Interface)]
                            Object pUnkOuter,
                            [MarshalAs(UnmanagedType.LPStruct)]
                            Guid riid,
                            [MarshalAs(UnmanagedType.Interface)]
                            out Object ppvObject);

        /// <summary>
        /// Passing true holds the server in memory, and false releases that hold.
        /// </summary>
        [PreserveSig]
        int LockServer(bool fLock);
    }
}
