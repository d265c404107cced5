/*
 * Declares the P/Invoke signatures needed to pump Win32 messages: PeekMessage or GetMessage fills
 * an MSG, TranslateMessage and DispatchMessage handle it, and WaitMessage blocks until new input
 * arrives. Wide and ANSI forms of GetMessage and DispatchMessage sit side by side, so a caller can
 * pick the pair that matches IsWindowUnicode for the target window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Syromex.AppFramework.Forms
{
    /// <summary>
    /// The user32/kernel32 calls of SimpleApplication's message loop and paths. They need Windows;
    /// under Mono on Linux a call throws DllNotFoundException or EntryPointNotFoundException.
    /// </summary>
    internal static class AppNativeMethods
    {
        /// <summary>
        /// A zero window handle, passed as hwnd to take messages for any window of the calling
        /// thread and thread messages too.
        /// </summary>
        public static readonly HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

        /// <summary>
        /// The Win32 MSG struct; field order must match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            /// <summary>
            /// The native POINT pt is flattened into pt_x and pt_y, which keeps the same sequential
            /// layout.
            /// </summary>
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int pt_x;
            public int pt_y;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PeekMessage([In, Out] ref MSG msg, HandleRef hwnd, int msgMin, int msgMax, int remove);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessageW([In, Out] ref MSG msg, HandleRef hWnd, int uMsgFilterMin, int uMsgFilterMax);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessageA([In, Out] ref MSG msg, HandleRef hWnd, int uMsgFilterMin, int uMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TranslateMessage([In, Out] ref MSG msg);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DispatchMessageW([In] ref MSG msg);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr DispatchMessageA([In] ref MSG msg);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WaitMessage();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(int id, int msg, int wparam, int lparam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowUnicode(HandleRef hWnd);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// Returns the count of characters written into buffer, whose capacity must be at least
        /// length; zero means failure, readable through Marshal.GetLastWin32Error since
        /// SetLastError is on.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetModuleFileName(HandleRef hModule, StringBuilder buffer, int length);
    }
}
