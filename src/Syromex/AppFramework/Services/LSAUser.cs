using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Logon sessions of this machine.
    /// </summary>
    internal static class LSAUser
    {
        /// <summary>
        /// Whether a user is logged on interactively, seen by the shell (explorer) running in a
        /// session.
        /// </summary>
        public static bool ListLogonUser()
        {
            return ProcessHelper.GetExplorerProcessId() != 0;
        }
    }
}
