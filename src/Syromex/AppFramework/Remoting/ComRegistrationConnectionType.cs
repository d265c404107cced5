/*
 * COM-visible copy of the REGCLS registration values, numbered the same way so that a value can be
 * cast straight to REGCLS.
 */
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{
  [ComVisible(true)]
  public enum ComRegistrationConnectionType
  {
    SingleUse = 0,
    MultipleUse = 1,
    MultiSeparate = 2,
    Suspended = 4,
    Surrogate = 8
  }
}
