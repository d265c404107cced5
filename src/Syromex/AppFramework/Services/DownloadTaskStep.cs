using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
  /// <summary>
  /// The values run in sequence, ending in Error, Complete or Canceled.
  /// </summary>
  [ComVisible(true)]
  public enum DownloadTaskStep
  {
    None = 0,
    Request = 1,
    Download = 2,
    Finishing = 3,
    Error = 4,
    Complete = 5,
    Canceled = 6

  }
}
