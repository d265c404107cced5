/*
 * Exposes to COM the same identity as the imported Remoting IComObjectAlive by sharing its GUID
 * and DispIds, so a managed object can implement what COM clients call.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{

  [ComVisible(true)]
  [Guid("3C4C4614-EE1D-4db9-BC2D-A09746667975")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IComServerObjectAlive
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
