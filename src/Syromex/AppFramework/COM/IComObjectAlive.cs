/*
 * Declares a dual COM interface, imported by its GUID, through which a client checks whether an
 * object is alive, disposes it, or asks it to quit.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.COM
{
    [ComImport]
    [Guid("189615B4-A6F0-43EC-B077-8DDF66C56BFB")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IComObjectAlive
    {
        /// <summary>
        /// PreserveSig together with the Error return marshalling hands the raw HRESULT back to the
        /// caller instead of turning a failure into an exception.
        /// </summary>
        [PreserveSig]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Error)]
        new int IsAlive();
        /// <summary>
        /// Dispose the instance.
        /// </summary>
        [PreserveSig]
        [DispId(2)]
        new void Dispose();

        /// <summary>
        /// Quit has no PreserveSig, so a failing HRESULT from the object surfaces as a .NET
        /// exception.
        /// </summary>
        [DispId(3)]
        new void Quit(bool forceQuit);
    }


}
