/*
 * Exposes to COM the same identity as the imported IComObjectRegistration by sharing its GUID and
 * DispIds, so a managed server can implement it.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{
  [Guid("3218B063-5DAF-4668-AE5E-C77BC421F92A")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IComServerRegistration
  {
    [DispId(1)]
    ComRegistrationClassContext ClassContext { get;}

    [DispId(2)]
    ComRegistrationConnectionType ConnectionType { get; }
  }
}
