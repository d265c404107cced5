/*
 * Declares the Win32 entry points of a thread message loop: the thread id, posting, peeking,
 * waiting for, getting, translating and dispatching messages. It also declares the module file
 * name and a file-URI path helper. Get and dispatch come in Unicode (DL) and ANSI (Z) forms, and
 * IsWindowUnicode decides which pair suits a window. Overloads sharing a name differ only by their
 * parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace A
{
    /// <summary>
    /// The user32 and kernel32 calls of MessageLoopApplication's message loop.
    /// </summary>
    internal sealed class SRI
    {
        /// <summary>
        /// A null window handle makes GetMessage and PeekMessage return messages for every window
        /// of the calling thread and for thread messages.
        /// </summary>
        internal static readonly HandleRef nj = new HandleRef(null, IntPtr.Zero);

        /// <summary>
        /// The Win32 MSG structure; a is the window handle and b the message number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct c
        {
            public IntPtr a;
            public int b;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            /// <summary>
            /// The POINT member is split into two ints so the sequential layout still matches MSG.
            /// </summary>
            public int pt_x;
            public int pt_y;
        }

        [DllImport("kernel32", EntryPoint = "GetCurrentThreadId")]
        internal static extern int vq();

        [DllImport("user32", EntryPoint = "PostThreadMessage", CharSet = CharSet.Auto)]
        internal static extern bool I(int threadId, int msg, int wParam, int lParam);

        /// <summary>
        /// remove takes the PM_ flags; the result tells whether a message was available.
        /// </summary>
        [DllImport("user32", EntryPoint = "PeekMessage", CharSet = CharSet.Auto)]
        internal static extern bool I(ref c msg, HandleRef hwnd, int msgMin, int msgMax, int remove);

        /// <summary>
        /// Blocks the thread until a new message arrives in its queue.
        /// </summary>
        [DllImport("user32", EntryPoint = "WaitMessage")]
        internal static extern void I();

        [DllImport("user32", EntryPoint = "IsWindowUnicode")]
        internal static extern bool I(HandleRef hwnd);

        /// <summary>
        /// Returns false once WM_QUIT is retrieved, which ends the loop.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetMessageW", CharSet = CharSet.Unicode)]
        internal static extern bool DL(ref c msg, HandleRef hwnd, int msgMin, int msgMax);

        [DllImport("user32", EntryPoint = "GetMessageA", CharSet = CharSet.Ansi)]
        internal static extern bool Z(ref c msg, HandleRef hwnd, int msgMin, int msgMax);

        [DllImport("user32", EntryPoint = "TranslateMessage")]
        internal static extern bool I([In] ref c msg);

        /// <summary>
        /// Pairs with GetMessageW; the ANSI Z form pairs with GetMessageA.
        /// </summary>
        [DllImport("user32", EntryPoint = "DispatchMessageW", CharSet = CharSet.Unicode)]
        internal static extern IntPtr DL([In] ref c msg);

        [DllImport("user32", EntryPoint = "DispatchMessageA", CharSet = CharSet.Ansi)]
        internal static extern IntPtr Z([In] ref c msg);

        /// <summary>
        /// With a null module handle this gives the current process's executable path; the result
        /// is the number of characters copied.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetModuleFileName", CharSet = CharSet.Auto)]
        internal static extern int I(HandleRef module, StringBuilder buffer, int length);

        /// <summary>
        /// The local path of a file URI, with its fragment kept.
        /// </summary>
        internal static string I(string fileName)
        {
            Uri uri = new Uri(fileName);
            return uri.LocalPath + uri.Fragment;
        }
    }
}
