/*
 * Sequential struct of three delegate fields in vtable order, shaped like the IUnknown slots: the
 * first takes an instance and a Guid and returns a pointer, and the other two take only the
 * instance.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct XII
    {
        public PII I;
        public SII li;
        public SII Z;
        /// <summary>
        /// MarshalAs LPStruct hands the Guid to native code as a pointer to its 16 bytes rather
        /// than by value.
        /// </summary>
        public delegate int PII(IntPtr instance, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceId, out IntPtr result);
        public delegate int SII(IntPtr instance);
    }
}
