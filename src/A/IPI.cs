/*
 * Dual COM interface exposing read-only members: a QPI, two untyped objects, an exception and a
 * string.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
    /// <summary>
    /// The fixed Guid identifies this interface to COM, and NPI delegates carry it as their event
    /// argument.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("BE8A0F24-245D-4EDC-8F69-0347D3E18AAA")]
    public interface IPI
    {
        QPI I { get; }
        object DL { get; }
        Exception LL { get; }
        string QL { get; }
        object BL { get; }
    }
}
