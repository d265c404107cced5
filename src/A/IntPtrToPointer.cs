/*
 * Reinterprets an IntPtr as an untyped pointer, so IntPtr.Zero becomes a null pointer.
 */
using System;
namespace A
{
    internal sealed class IntPtrToPointer
    {
        internal static unsafe void* Convert(IntPtr pointer)
        {
            return (void*)pointer;
        }
    }
}
