/*
 * Reinterprets an IntPtr as a raw void pointer without copying anything; callers need an unsafe
 * context.
 */
using System;
namespace A
{
    internal sealed class WTI
    {
        internal static unsafe void* I(IntPtr pointer)
        {
            return (void*)pointer;
        }
    }
}
