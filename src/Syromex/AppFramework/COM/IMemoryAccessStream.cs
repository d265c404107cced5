/*
 * Moves raw bytes through unmanaged buffers; each call passes a pointer and a byte length and
 * returns an int.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Syromex.AppFramework.COM
{
  public interface IMemoryAccessStream
  {
    int Read([In]IntPtr buf, [In] int len);

    int Write([In]IntPtr buf, [In] int len);

  } // end interface
} // end namespace
