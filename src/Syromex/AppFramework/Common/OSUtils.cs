using System;
using System.Security.Principal;

namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// Facts about the operating system and the current user.
    /// </summary>
    public static class OSUtils
    {
        /// <summary>
        /// True on a 64-bit Windows, also when this process runs as 32-bit under WOW64.
        /// </summary>
        public static bool IsPlatformX64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// True when the current user is in the local Administrators group; any failure gives false.
        /// </summary>
        public static bool IsAdminUser
        {
            get
            {
                try
                {
                    using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                    {
                        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("IsAdminUser Error: ", ex);
                    return false;
                }
            }
        }
    }
}
