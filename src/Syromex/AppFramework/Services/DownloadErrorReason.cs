/*
 * COM-visible reason a download failed, ranging from request and response errors to disk and
 * device problems.
 */
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
  [ComVisible(true)]
  public enum DownloadErrorReason { 
    Unknown = 0,
    Request,
    Response,
    ResUnavailable,
    NoEnoughSpace,
    NoDevice,
    FileExistOnDevice,
    InvalidDisk
  }
}
