/*
 * A flags value marking the screen area where an advertisement appears.
 */
using System;

namespace Syromex.AppFramework.Services
{
  [Flags]
  public enum AdvertisingLocation
  {
    Unknown,
    Login,
    Upgrade,
    Footer
  }
}
