/*
 * COM-visible category of a download task, with Unknown as the zero value.
 */
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
  [ComVisible(true)]
  public enum DownloadTaskType
  {
    Unknown=0,
    Production,
    Package,
    Update,
    Resource
  }
}
