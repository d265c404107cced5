/*
 * Sequential interop struct whose whole native layout is one pointer-sized field.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    internal struct NII
    {
        public IntPtr I;
    }
}
