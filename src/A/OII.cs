using System;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// Prepares an in-process object to answer COM QueryInterface for the given interface: its
    /// COM-callable wrapper is built for that interface up front. COM exists only on Windows.
    /// </summary>
    internal sealed class OII
    {
        internal static void I(object instance, Type interfaceType)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            Marshal.Release(Marshal.GetComInterfaceForObject(instance, interfaceType));
        }
    }
}
