using System;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Syromex.AppFramework.Common
{
    public static class RegistryHelper
    {
        /// <summary>
        /// The HKEY_CURRENT_USER handle of the user this thread impersonates (see
        /// ImpersonateLoggedOnUser); IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr GetImpersonateUserRegistryHandle(RegistrySecurity access)
        {
            IntPtr hKey;
            if (NativeMethods.RegOpenCurrentUser((int)access, out hKey) != 0)
            {
                return IntPtr.Zero;
            }
            return hKey;
        }

        /// <summary>
        /// Wraps a native registry handle as a RegistryKey. With ownsHandle the key closes the
        /// handle when disposed. The key is opened with the access the handle was opened with, so
        /// writable only documents the caller's intent.
        /// </summary>
        public static RegistryKey _pointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle)
        {
            return RegistryKey.FromHandle(new SafeRegistryHandle(hKey, ownsHandle));
        }
    }
}
