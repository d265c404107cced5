using System.Runtime.InteropServices;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// The base COM interface; declared for its IID, which class factories accept.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000000-0000-0000-C000-000000000046")]
    internal interface IUnknown
    {
    }

    /// <summary>
    /// The automation interface; declared for its IID, which class factories accept.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020400-0000-0000-C000-000000000046")]
    internal interface IDispatch
    {
    }
}
