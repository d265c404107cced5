/*
 * Starts a process, optionally elevated, by asking an out-of-process COM update service to launch
 * it, then optionally waits on the returned process handle. OnWork tries the newer IUpdateServices
 * first and falls back to the older interface only when the newer service could not be created at
 * all. A successful launch stores the process id and wraps the returned handle in procHandle,
 * which the wait, the Handle property, Cancel and Dispose all share.
 */
using System;
using System.Diagnostics;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 提权启动进程任务
    /// </summary>
    public class ElevationProcessExecuteTask : AsyncTask
    {
        ProcessStartInfo startInfo;
        /// <summary>
        /// Wraps the handle of the launched process; it stays null until a launch succeeds.
        /// </summary>
        ProcessWaitHandle procHandle;
        ExecuteWait wait;
        int pid;
        /// <summary>
        /// Holds the id of the requesting process, which is passed to the service with each Exec
        /// call.
        /// </summary>
        int callerPid;
        bool elevation;

        public ElevationProcessExecuteTask(int callerPid, ProcessStartInfo startInfo, bool elevation, ExecuteWait wait, AsyncTaskCompletedEventHandler completed, object userState)
            : base(completed, userState)
        {
            this.callerPid = callerPid;
            this.startInfo = startInfo;
            this.wait = wait;
            this.elevation = elevation;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Closing releases the native process handle held by the wrapper.
            if (procHandle != null)
            {
                procHandle.Close();
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            // Closes the process handle after the base cancellation; the launched process itself
            // is not terminated here.
            if (procHandle != null)
            {
                procHandle.Close();
            }
        }

        protected override Boolean OnWork(object workUserState)
        {
            Boolean success, exist;
            // If the newer service exists but its Exec fails, exist is true and no fallback is
            // attempted.
            success = RunByWAF3(startInfo, out exist);
            if (!success && !exist) // WAF3没有成功发起提权执行并且没有找到更新服务进程
            {
                success = RunByWAF2(startInfo);
            }
            if (success)
            {
                switch (wait)
                {
                    // Waiting for input idle does not change success; only the wait for
                    // termination does, through the result of WaitForExit. Any other wait value
                    // returns right after launch.
                    case ExecuteWait.WaitUntilIdle:
                        if (procHandle != null)
                            procHandle.WaitForInputIdle();
                        break;
                    case ExecuteWait.WaitUntilTerminated:
                        if (procHandle != null)
                            success = procHandle.WaitForExit();
                        break;
                }
            }
            return success;
        }

        //启动事件，
        public event EventHandler Started;

        protected virtual void OnStarted(EventArgs e)
        {
            if (Started != null)
                Started(this, e);
        }

        #region 兼容
        /// <summary>
        /// 兼容所有产品的安装包
        /// </summary>
        private Boolean RunByWAF2(ProcessStartInfo startInfo)
        {
            Boolean success = false;
            IUpdateServicesOld2 service = null;
            try
            {
                // CLSCTX.LOCAL_SERVER asks COM for an out-of-process server; a creation failure is
                // logged and leaves service null.
                service = (IUpdateServicesOld2)COMHelper.CreateInstance(typeof(CoUpdateServicesOld).GUID, typeof(IUpdateServicesOld).GUID, CLSCTX.LOCAL_SERVER);
            }
            catch (Exception e)
            {
                Loger.Write("Create update service error: ", e);
            }

            if (service != null)
            {
                try
                {
                    int processId;
                    IntPtr value;
                    int reserved;
                    // ExecWait.NoWait makes the service return at once with the new process id and
                    // a handle, so any waiting happens locally in OnWork.
                    success = service.Exec(callerPid, startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, (int)startInfo.WindowStyle, elevation, ExecWait.NoWait, out processId, out value, out reserved);
                    if (success)
                    {
                        pid = processId;
                        procHandle = new ProcessWaitHandle(value, true);
                    }
                }
                catch (Exception e1)
                {
                    success = false;
                    Loger.Write(e1);
                }
                finally
                {
                    // The COM wrapper is released through IComObjectAlive whether Exec succeeded
                    // or threw.
                    if (service != null)
                    {
                        ((IComObjectAlive)service).Dispose();
                    }
                }
            }
            return success;
        }

        private Boolean RunByWAF3(ProcessStartInfo startInfo, out Boolean serviceExist)
        {
            Boolean success = false;
            serviceExist = false;
            IUpdateServices service = null;
            try
            {
                service = (IUpdateServices)COMHelper.CreateInstance(typeof(CoUpdateServices).GUID, typeof(IUpdateServices).GUID, CLSCTX.LOCAL_SERVER);
            }
            catch (Exception e)
            {
                Loger.Write("Create update service error: ", e);
            }

            if (service != null)
            {
                // This flag is set as soon as the service object exists, before Exec runs, so
                // OnWork can tell a missing service from a failed launch.
                serviceExist = true;
                try
                {
                    int processId;
                    IntPtr value;
                    int reserved;
                    success = service.Exec(callerPid, startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, (int)startInfo.WindowStyle, elevation, ExecWait.NoWait, out processId, out value, out reserved);
                    if (success)
                    {
                        pid = processId;
                        procHandle = new ProcessWaitHandle(value, true);
                    }
                }
                catch (Exception e1)
                {
                    success = false;
                    Loger.Write(e1);
                }
                finally
                {
                    if (service != null)
                    {
                        ((IComObjectAlive)service).Dispose();
                    }
                }
            }
            return success;
        }
        #endregion

        public int PID
        {
            get { return pid; }
        }

        public IntPtr Handle
        {
            get
            {
                // Returns the raw handle without taking a reference, so it becomes invalid once
                // Cancel or Dispose closes procHandle; before a successful launch it is zero.
                if (procHandle != null)
                    return procHandle.SafeWaitHandle.DangerousGetHandle();
                else
                    return IntPtr.Zero;
            }
        }
    }
}
