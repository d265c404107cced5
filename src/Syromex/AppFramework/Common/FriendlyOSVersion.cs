/*
 * Names Windows releases in ascending order, with Unknown first and WinNewer for anything after
 * Win10.
 */
namespace Syromex.AppFramework.Common
{
  public enum FriendlyOSVersion
  {
    Unknown,
    Win95,
    Win98,
    WinME,
    NT351,
    NT40,
    Win2K,
    XP,
    Win2003,
    Vista,
    Win7,
    Win8,
    Win81,
    Win10,
    WinNewer
  }
}
