/*
 * Handler signature for download task events, kept out of COM type export by ComVisible(false).
 */
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
  [ComVisible(false)]
  public delegate void DownloadTaskEventHandler(object sender, IDownloadTaskEventArgs e);
}
