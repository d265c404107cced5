/*
 * Sequential interop struct using the ANSI charset that mixes shorts, ints and three pointer-sized
 * fields, so its field order fixes the native layout.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
    /// <summary>
    /// Reordering fields or changing their types shifts every later offset, and native code reading
    /// the struct would then misread its values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct WSI
    {
        public short I;
        public short Z;
        public int bz;
        public IntPtr ca;
        public IntPtr cb;
        public IntPtr DL;
        public int cc;
        public int cd;
        public int LL;
        public short ce;
        public short cf;
    }
}
