/*
 * Imports a dual COM interface for checking whether an object is alive and for disposing it;
 * IsAlive hands back the HRESULT instead of throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{
  [ComImport]
  [Guid("3C4C4614-EE1D-4db9-BC2D-A09746667975")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IComObjectAlive
  {
    [PreserveSig]
    [DispId(1)]
    [return: MarshalAs(UnmanagedType.Error)]
    new int IsAlive();

    [PreserveSig]
    [DispId(2)]
    new void Dispose();
  }
}
