/*
 * Imports a dual COM interface through which an object reports, read-only, the class context and
 * connection type used for its COM registration.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{
  [ComImport]
  [Guid("3218B063-5DAF-4668-AE5E-C77BC421F92A")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IComObjectRegistration
  {
    [DispId(1)]
    ComRegistrationClassContext ClassContext { get;}

    [DispId(2)]
    ComRegistrationConnectionType ConnectionType { get; }
  }
}
