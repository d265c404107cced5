/*
 * Runs an external program as an asynchronous task and collects what it writes to standard output
 * and error. OnWork casts its work state to ProcessStartInfo and hands it to OnExecute. OnExecute
 * starts the process and reads its output, line by line in asynchronous mode or as two
 * whole-stream reads that WaitDone collects in synchronous mode. It then waits until the program
 * is idle or exits, as execWait says. OnCompleted(Exception) passes success to DoComplete. The
 * override OnCompleted(AsyncTaskCompletedEventArgs) turns collected output into ErrorText and the
 * execCompleted result. The exit event, reader threads and waiting thread share isExited and the
 * output builders.
 */
using Syromex.AppFramework.Common;
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 使用异步方式执行一个进程
    /// </summary>
    public class AsyncExecuteProcessTask : AsyncTask
    {
        /// <summary>
        /// Holds everything the program wrote. In asynchronous mode, stdout and stderr lines appear
        /// in arrival order. In synchronous mode, all stdout comes first, then all stderr. It is
        /// also the lock object for the two reader threads.
        /// </summary>
        private StringBuilder outputResult;
        /// <summary>
        /// Holds stderr only and fills ErrorText when nothing else set it. Lines are appended
        /// without separators.
        /// </summary>
        private StringBuilder errorOutput;

        private Process process;
        /// <summary>
        /// Whole-stream reads started in synchronous mode; WaitDone takes each one once.
        /// </summary>
        private Task<string> outputRead;
        private Task<string> errorRead;
        private string processName;
        /// <summary>
        /// Set by the exit event, by the waits and by start failures. Once true, KillProcess leaves
        /// the process alone and WaitProcessExit returns at once.
        /// </summary>
        private bool isExited = false;
        private bool completedOnProcessExited = false;

        private AsyncExecuteCompletedEventHandler execCompleted;
        /// <summary>
        /// With WaitUntilIdle the program keeps running after the task; only WaitUntilTerminated
        /// makes Cancel and Dispose kill it.
        /// </summary>
        private ExecuteWait execWait = ExecuteWait.WaitUntilIdle;

        private int processId;

        //
        //  摘要:
        //     在向重定向的 System.Diagnostics.Process.StandardOutput 流写入时发生。
        public event AsyncExecuteCompletedEventHandler NewOutputLine;

        public AsyncExecuteProcessTask(ProcessStartInfo startInfo, ExecuteWait execWait)
            : this(execWait, null, null, null)
        {
            // Keeps startInfo as the work state that OnWork casts back to ProcessStartInfo.
            this.workUserState = startInfo;
            this.execWait = execWait;
        }

        /// <summary>
        /// 初始化异步执行进程环境
        /// </summary>
        /// <param name="execWait">指定等待进程执行完成时的条件</param>
        /// <param name="completed">完成事回调函数</param>
        /// <param name="userState">用户自定义状态</param>
        public AsyncExecuteProcessTask(ExecuteWait execWait, AsyncTaskCompletedEventHandler completed, object userState)
            : this(execWait, null, completed, userState)
        {
        }

        /// <summary>
        /// 初始化异步执行进程环境
        /// </summary>
        /// <param name="execWait">指定等待进程执行完成时的条件</param>
        /// <param name="completed">完成事回调函数</param>
        /// <param name="userState">用户自定义状态</param>
        public AsyncExecuteProcessTask(ExecuteWait execWait, AsyncExecuteCompletedEventHandler completed, object userState)
            : this(execWait, completed, null, userState)
        {
        }

        /// <summary>
        /// 初始化异步执行进程环境
        /// </summary>
        /// <param name="execWait">指定等待进程执行完成时的条件</param>
        /// <param name="completed">完成事回调函数</param>
        /// <param name="userState">用户自定义状态</param>
        public AsyncExecuteProcessTask(ExecuteWait execWait, AsyncExecuteCompletedEventHandler execCompleted, AsyncTaskCompletedEventHandler completed, object userState)
            : base(completed, userState)
        {
            this.execCompleted = execCompleted;
            this.execWait = execWait;

            this.outputResult = new StringBuilder();
            this.errorOutput = new StringBuilder();
        }

        public override void Cancel()
        {
            base.Cancel();

            // In WaitUntilIdle mode cancelling ends the task but leaves the program running.
            if (execWait == ExecuteWait.WaitUntilTerminated)
            {
                KillProcess();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The process is killed and closed only in WaitUntilTerminated mode; otherwise
            // disposing leaves it running.
            if (execWait == ExecuteWait.WaitUntilTerminated)
                CloseProcess(true);

            base.Dispose(disposing);
        }

        protected void CloseProcess(bool kill)
        {
            Process p = process;
            if (p != null)
            {
                if (kill)
                    KillProcess();
                // Close releases the Process object's resources; with kill false the program
                // itself keeps running.
                p.Close();
            }
        }

        private void KillProcess()
        {
            Process p = process;
            if (p != null && !isExited)
            {
                try
                {
                    // Kill throws InvalidOperationException when the process has already exited or
                    // never started, and that case is ignored. Other failures, such as access
                    // denied, are only traced.
                    p.Kill();
                }
                catch (InvalidOperationException)
                {
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Kill Process {0} Error:", processName) + ex.Message);
                }
            }
        }

        public bool Start(bool synchronous, string cmd)
        {
            // The whole cmd string becomes FileName, so it must be just the program path;
            // arguments need the ProcessStartInfo overload.
            ProcessStartInfo startInfo = new ProcessStartInfo(cmd);
            startInfo.CreateNoWindow = true;
            // Without the shell, OnExecute redirects stdout and stderr so the output is captured.
            startInfo.UseShellExecute = false;
            return Start(synchronous, startInfo);
        }

        /// <summary>
        /// 启动异步执行任务
        /// </summary>
        /// <param name="synchronous">指定是否同步模式执行</param>
        /// <param name="startInfo">进程启动信息</param>
        public bool Start(bool synchronous, ProcessStartInfo startInfo)
        {
            return base.Start(synchronous, startInfo);
        }

        /// <summary>
        /// 任务开始执行
        /// </summary>
        /// <param name="state">用户指定的状态信息</param>
        /// <returns>true:完成，false:用户取消</returns>
        protected override bool OnWork(object workUserState)
        {
            // The work state must be a ProcessStartInfo, or the cast throws InvalidCastException.
            OnExecute((ProcessStartInfo)workUserState);
            return base.OnWork(workUserState);
        }

        /// <summary>
        /// 执行目标进程
        /// </summary>
        protected virtual void OnExecute(ProcessStartInfo startInfo)
        {
            OnProgress(0);

            Exception err = null;
            try
            {
                // Redirection works only with UseShellExecute false; with the shell no output is
                // captured and ResultStr stays empty.
                if (startInfo.UseShellExecute == false)
                {
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                }

                process = new Process();
                process.StartInfo = startInfo;

                //# Define an event handler that will be triggered when the process ends (commonly when the 
                //#  program closes).
                try
                {
                    // Exited is raised only with EnableRaisingEvents on, and its handler runs on
                    // another thread than this one.
                    process.EnableRaisingEvents = true;
                    process.Exited += new EventHandler(OnProcessExited);
                }
                catch (Exception ex)
                {
                    Loger.Write("Moniter Process Events Error: ", ex);
                }

                // These handlers fire only after BeginOutputReadLine and BeginErrorReadLine, which
                // only asynchronous mode calls.
                process.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);

                process.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);

                Loger.WriteLine(string.Format("Start process {0}", startInfo.FileName), LogLevel.Trace);

                // If Start returns false, neither wait runs and isExited stays false, so the task
                // is not completed here.
                if (process.Start())
                {
                    processId = process.Id;
                    processName = Path.GetFileName(startInfo.FileName);
                    if (Synchronous == false)
                    {
                        // async read the output stream
                        if (startInfo.UseShellExecute == false)
                        {
                            // Line reads and ReadToEndAsync cannot be mixed on one stream, so each
                            // mode uses only one of them.
                            process.BeginOutputReadLine();
                            process.BeginErrorReadLine();
                        }
                        OnExecuted();
                    }
                    else if (startInfo.UseShellExecute == false)
                    {
                        // Drains the pipes during the wait below, so a program that writes more
                        // than they hold can exit; WaitDone collects what was read.
                        outputRead = process.StandardOutput.ReadToEndAsync();
                        errorRead = process.StandardError.ReadToEndAsync();
                    }
                    switch (execWait)
                    {
                        case ExecuteWait.WaitUntilIdle:
                            try
                            {
                                // Polls in 200 ms steps so completion, cancellation or the exit
                                // event can end the wait between polls. WaitForInputIdle returns
                                // true once the program's message loop is idle.
                                while (!IsCompleted && !IsCancelled && !isExited && !process.WaitForInputIdle(200))
                                {
                                }
                            }
                            catch (InvalidOperationException)
                            {
                                // A program without a window has no idle state to wait for; one
                                // that has exited is read below.
                                isExited = process.HasExited;
                            }
                            break;
                        case ExecuteWait.WaitUntilTerminated://同步模式
                            //以毫秒为单位你希望等待进程退出。-1的或如果else没有设置，那么该方法将等待一个退出进程。
                            while (!IsCompleted && !IsCancelled && !isExited)
                            {
                                // Stores the poll result so the check after the switch sees the
                                // exit.
                                isExited = process.WaitForExit(200);
                            }
                            break;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception utex)
            {
                // A start failure, such as a missing file, lands here; error 1223 is treated as a
                // user cancellation.
                this.errorCode = utex.NativeErrorCode;
                if (errorCode == 1223)
                {
                    this.isCancelled = true;
                    this.status = TaskCompletedStatus.Cancelled;
                }

                // Marking the process as exited keeps KillProcess and the waits from touching it
                // before the exception is rethrown.
                isExited = true;
                throw;
            }
            catch (Exception ex)
            {
                isExited = true;
                throw;
            }

            // The task is completed here only when the program has exited; otherwise completion is
            // left to OnProcessExited.
            if (this.isExited)
            {
                // Lets the output readers reach the end of the streams before the result is used.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // A nonzero exit code fails the task, and exit code 2 also counts as
                    // cancellation. Example: exit code 1 gives errorCode 1 and IsSuccess false,
                    // while exit code 0 leaves both untouched.
                    errorCode = process.ExitCode;
                    if (errorCode == 2)
                    {
                        this.isCancelled = true;
                        this.status = TaskCompletedStatus.Cancelled;
                    }

                    this.IsSuccess = false;
                }
                try
                {
                    // Progress 100 is reported only if nothing, such as the exit event, completed
                    // the task meanwhile.
                    if (!IsCompleted)
                        OnProgress(100);

                    OnCompleted(err);
                }
                catch (Exception ex)
                {
                    // Exceptions from completion callbacks are traced and swallowed, so they do
                    // not escape OnWork.
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// 进程启动后调用（仅异步模式）
        /// </summary>
        protected virtual void OnExecuted()
        {
        }

        /// <summary>
        /// 等待进程进入空闲状态
        /// </summary>
        /// <param name="millisecondsTimeout">等待超时</param>
        /// <returns>true:已空闲，false:超时</returns>
        public bool WaitForInputIdle(int millisecondsTimeout)
        {
            // Needs a started process; process is null until OnExecute runs.
            return process.WaitForInputIdle(millisecondsTimeout);
        }


        /// <summary>
        /// 等待当前任务完成
        /// </summary>
        /// <param name="millisecondsTimeout">等待超时</param>
        /// <returns>true:任务已完成，false：超时未完成</returns>
        public bool WaitProcessExit(int millisecondsTimeout)
        {
            // Caches the exit, so later calls return without touching the process.
            if (!isExited)
                isExited = process.WaitForExit(millisecondsTimeout);
            return isExited;
        }

        //// <summary>
        //// 等待当前任务完成
        //// </summary>
        //// <param name="millisecondsTimeout">等待超时</param>
        //// <returns>true:任务已完成，false：超时未完成</returns>
        public override bool WaitDone(int millisecondsTimeout)
        {
            if (Synchronous)
            {
                // Elapsed time is the TickCount difference; a negative timeout waits without
                // limit. Example: 1000 ms allows about ten 100 ms polls.
                int tickCount = Environment.TickCount;
                do
                {
                    isExited = process.WaitForExit(100);
                }
                while (!IsCompleted && (!isExited && !IsCancelled && (millisecondsTimeout < 0 || (Environment.TickCount - tickCount) < millisecondsTimeout)));
                if (isExited)
                {
                    if (process.StartInfo.RedirectStandardOutput)
                        this.outputResult.Append(Interlocked.Exchange(ref outputRead, null)?.Result);
                    if (process.StartInfo.RedirectStandardError)
                    {
                        string msg = Interlocked.Exchange(ref errorRead, null)?.Result;
                        this.errorOutput.Append(msg);
                        // Error text goes to both builders after all stdout, so ResultStr holds
                        // stdout followed by stderr in this mode.
                        this.outputResult.Append(msg);
                    }
                }
                return isExited;
            }
            else
            {
                return base.WaitDone(millisecondsTimeout);
            }
        }

        public bool WaitResult(int millisecondsTimeout)
        {
            // Returns at once when output has already arrived; otherwise polls every 100 ms until
            // output, exit, cancellation or timeout.
            if (outputResult.Length == 0)
            {
                int tickCount = Environment.TickCount;
                do
                {
                    isExited = process.WaitForExit(100);
                    // A program that has exited ends the wait once its output readers are done.
                    if (isExited)
                        process.WaitForExit();

                    if (isExited || IsCancelled || (millisecondsTimeout >= 0 && (Environment.TickCount - tickCount) >= millisecondsTimeout))
                        break;
                }
                while (outputResult.Length == 0);
            }

            // True only if some output was collected, even when the wait ended on exit or timeout.
            return outputResult.Length > 0;
        }

        /// <summary>
        /// 进程退出回调函数
        /// </summary>
        private void OnProcessExited(object sender, EventArgs e)
        {
            // Setting this lets the poll loops in OnExecute, WaitDone and WaitResult stop at their
            // next check.
            this.isExited = true;
            // While OnExecute still runs, it reads the exit code and completes the task itself.
            if (State != AsyncTaskState.Working)
                OnCompleted(null);
        }

        private void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks end of stream and an empty line carries nothing, so both are
            // skipped.
            if (!string.IsNullOrEmpty(e.Data))
            {
                // Output and error lines arrive on two threads and share one builder.
                lock (this.outputResult)
                    this.outputResult.AppendLine(e.Data);
                // Stderr lines also go to errorOutput, joined without newlines, to become
                // ErrorText.
                this.errorOutput.Append(e.Data);
                OnNewOutputLine(e.Data);
            }
        }

        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                lock (this.outputResult)
                    this.outputResult.AppendLine(e.Data);
                OnNewOutputLine(e.Data);
            }
        }

        #region Event Handlers

        private void OnNewOutputLine(string line)
        {
            // Copying the delegate keeps a concurrent unsubscribe from clearing it between the
            // check and the call. Handlers run on the reader thread.
            AsyncExecuteCompletedEventHandler handler = NewOutputLine;
            // The line travels as Result with no error and no cancel flag, so reading it never
            // throws.
            AsyncExecuteCompletedEventArgs args = new AsyncExecuteCompletedEventArgs(null, false, AsyncState, line);
            if (handler != null)
                handler(this, args);
        }

        private void OnCompleted(Exception ex)
        {
            int result;
            // Success needs both IsSuccess and no exception; DoComplete receives it as a bool.
            if (IsSuccess && ex == null)
                result = 1;
            else
                result = 0;

            DoComplete(result != 0, ex);
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            // Stderr becomes ErrorText only if nothing set ErrorText earlier.
            if (string.IsNullOrEmpty(this.ErrorText) && this.errorOutput.Length > 0)
                this.ErrorText = this.errorOutput.ToString();

            // The callback's Result carries the full ResultStr, stdout and stderr together.
            AsyncExecuteCompletedEventArgs args = new AsyncExecuteCompletedEventArgs(
                this.Error, this.IsCancelled, this.AsyncState,
                ResultStr);

            AsyncExecuteCompletedEventHandler handler = this.execCompleted;
            if (handler != null)
                handler.Invoke(this, args);
            // execCompleted runs before the base completion.
            base.OnCompleted(e);
        }

        #endregion

        #region Properites
        public override object Result
        {
            get
            {
                return ResultStr;
            }
        }

        public int ProcessId
        {
            get { return processId; }
        }

        /// <summary>
        /// 是否因为进程退出而导致任务退出
        /// </summary>
        public bool CompletedOnProcessExited
        {
            get { return completedOnProcessExited; }
            protected set { completedOnProcessExited = value; }
        }

        public string ResultStr
        {
            // Builds a new string on each read from the shared builder.
            get { return outputResult.ToString(); }
        }

        #endregion
    }

    /// <summary>
    /// 异步进程完成后，执行完成事回调函数的传入参数
    /// </summary>
    public class AsyncExecuteCompletedEventArgs : AsyncCompletedEventArgs
    {
        private string result;

        public AsyncExecuteCompletedEventArgs(Exception error, bool cancelled, object userState, string result)
            : base(error, cancelled, userState)
        {
            this.result = result;
        }

        /// <summary>
        /// Warning: The call to return completed asynch 
        /// Ask man result if the error is null and IsCancelled is false
        /// </summary>
        public string Result
        {
            get
            {
                // Throws TargetInvocationException wrapping Error when an error is set, and
                // InvalidOperationException when cancelled. Callers should check Error and
                // Cancelled first.
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }
}
