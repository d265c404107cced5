using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Remoting
{
  /// <summary>
  /// The values match the native CLSCTX flags (and RegistrationClassContext), so they can be cast
  /// across directly.
  /// </summary>
  [ComVisible(true)]
  [System.Flags]
  public enum ComRegistrationClassContext
  {
    InProcessServer = 1,
    InProcessHandler = 2,
    LocalServer = 4,
    InProcessServer16 = 8,
    RemoteServer = 16,
    InProcessHandler16 = 32,
    Reserved1 = 64,
    Reserved2 = 128,
    Reserved3 = 256,
    Reserved4 = 512,
    NoCodeDownload = 1024,
    Reserved5 = 2048,
    NoCustomMarshal = 4096,
    EnableCodeDownload = 8192,
    NoFailureLog = 16384,
    DisableActivateAsActivator = 32768,
    EnableActivateAsActivator = 65536,
    FromDefaultContext = 131072
  }
}
