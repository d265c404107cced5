using System;
using System.Diagnostics;

namespace Syromex.AppFramework.Common
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Gives the session id and an access token of a process; processId 0 means the desktop
        /// shell (explorer), so the token is that of the logged-on user. The caller closes the token
        /// with CloseHandle. On failure sessionId is -1, userToken is IntPtr.Zero and false is
        /// returned.
        /// </summary>
        public static bool GetSessionId(int processId, out int sessionId, out IntPtr userToken)
        {
            sessionId = -1;
            userToken = IntPtr.Zero;
            try
            {
                if (processId == 0)
                {
                    processId = GetExplorerProcessId();
                    if (processId == 0)
                    {
                        return false;
                    }
                }
                if (!NativeMethods.ProcessIdToSessionId(processId, out sessionId))
                {
                    sessionId = -1;
                    return false;
                }
                IntPtr hProcess = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_INFORMATION, false, processId);
                if (hProcess == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    if (!NativeMethods.OpenProcessToken(hProcess, NativeMethods.TOKEN_QUERY | NativeMethods.TOKEN_DUPLICATE | NativeMethods.TOKEN_IMPERSONATE, out userToken))
                    {
                        userToken = IntPtr.Zero;
                        return false;
                    }
                }
                finally
                {
                    NativeMethods.CloseHandle(hProcess);
                }
                return true;
            }
            catch (Exception ex)
            {
                Loger.Write("GetSessionId Error: ", ex);
                return false;
            }
        }

        /// <summary>
        /// The id of a running explorer.exe, preferring one in this process's session; 0 when none
        /// runs.
        /// </summary>
        public static int GetExplorerProcessId()
        {
            int result = 0;
            int currentSession = Process.GetCurrentProcess().SessionId;
            foreach (Process process in Process.GetProcessesByName("explorer"))
            {
                using (process)
                {
                    if (result == 0 || process.SessionId == currentSession)
                    {
                        result = process.Id;
                    }
                }
            }
            return result;
        }
    }
}
