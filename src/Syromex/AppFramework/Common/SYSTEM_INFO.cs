using System;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Common
{
  /// <summary>
  /// Sequential layout must match the native struct field for field, since it is filled by the
  /// system. IntPtr fields change size between 32-bit and 64-bit processes, so the struct size
  /// changes with them. The 16-bit short fields keep the native word widths. Do not reorder, widen
  /// or add fields.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SYSTEM_INFO
  {
    /// <summary>The processor architecture of the installed operating system.</summary>
    public short wProcessorArchitecture;

    /// <summary>Reserved for future use.</summary>
    public short wReserved;

    // ReSharper disable InconsistentNaming
    /// <summary>Page size and granularity</summary>
    /// <remarks>The page size is the granularity of page protection and commitment.</remarks>
    public int dwPageSize;

    /// <summary>Pointer to the lowest memory address accessible to applications and dynamic-link libraries (DLLs).</summary>
    public IntPtr lpMinimumApplicationAddress;

    /// <summary>Pointer to the highest memory address accessible to applications and DLLs.</summary>
    public IntPtr lpMaximumApplicationAddress;

    /// <summary>Mask of the processors configured into the system.</summary>
    /// <remarks>An affinity mask is a bit vector in which each bit represents the processors that a process or thread is allowed to run on.</remarks>
    public IntPtr dwActiveProcessorMask;

    /// <summary>The number of logical processors in the current group.</summary>
    /// <remarks>To retrieve the correct value on systems that support more than 64 processors, use the GetLogicalProcessorInformation function</remarks>
    public int dwNumberOfProcessors;

    /// <summary>the type of processor. reserved; do not use.</summary>
    /// <remarks>For backward compatibility.</remarks>
    public int dwProcessorType;

    /// <summary>Granularity of virtual memory.</summary>
    /// <remarks>The granularity for the starting address at which virtual memory can be allocated.</remarks>
    public int dwAllocationGranularity;

    /// <summary>The architecture-dependent processor level. It should be used only for display purposes.</summary>
    /// <remarks>To determine the feature set of a processor, use the IsProcessorFeaturePresent function.</remarks>
    public short wProcessorLevel;

    /// <summary>The architecture-dependent processor revision.</summary>
    public short wProcessorRevision;

    // ReSharper restore InconsistentNaming
  }
}
