/*
 * Lets callers name a module's native resource type with ResType; every constructor and Exists
 * overload passes its arguments to the base type unchanged, apart from the cast of resType.
 */
using System;

namespace Syromex.Forms
{
    /// <summary>
    /// 以只读流的方式读取模块中的原生资源，不复制数据；读取期间模块必须保持加载。
    /// A.NativeResourceStream 按 <see cref="ResType"/> 取资源（两者的取值相同）。
    /// </summary>
    public class ResourceStream : A.NativeResourceStream
    {
        public ResourceStream(IntPtr hInstance, int resId, ResType resType)
            : base(hInstance, resId, (A.a)resType)
        {
        }

        public ResourceStream(IntPtr hInstance, string resName, ResType resType)
            : base(hInstance, resName, (A.a)resType)
        {
        }

        /// <summary>
        /// Lets a caller test for a resource before building a stream for it.
        /// </summary>
        public static bool Exists(IntPtr hInstance, int resId, ResType resType)
        {
            return A.NativeResourceStream.Exists(hInstance, resId, (A.a)resType);
        }

        public static bool Exists(IntPtr hInstance, string resName, ResType resType)
        {
            return A.NativeResourceStream.Exists(hInstance, resName, (A.a)resType);
        }
    }
}
