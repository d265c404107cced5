#region Using Directives

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

#endregion Using Directives

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 指示异步执行过程的状态。
    /// </summary>
    [ComVisible(true)]
    public enum AsyncTaskState : int
    {
        /// <summary>
        /// 没有状态。
        /// </summary>
        None,
        /// <summary>
        /// 等待执行过程。
        /// </summary>
        Waiting,
        /// <summary>
        /// 正在执行过程。
        /// </summary>
        Working,
        /// <summary>
        /// 执行过程完成。
        /// </summary>
        Completed,
        /// <summary>
        /// 已经完成，并处理完成后的回调。
        /// </summary>
        End,
    }

    /// <summary>
    /// 表示异步工作的回调方法。
    /// </summary>
    /// <param name="sender">发起方的对象。</param>
    /// <param name="userState">用户自定义的状态对象。</param>
    /// <returns>如果返回 true 表示异步任务已经执行成功，如果返回 false 表示异步任务没有执行。</returns>
    public delegate bool AsyncTaskWorkCallback(AsyncTask sender, object userState);
}

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 异步任务的基类：在工作线程上执行 OnWork（或构造时给出的工作回调），只完成一次，
    /// 完成后引发 Completed 事件、调用回调并设置 AsyncWaitHandle。
    /// </summary>
    [ComSourceInterfaces(typeof(IAsyncTaskHandlers))]
    public partial class AsyncTask : IAsyncTask, IDisposable
    {
        #region ### 字段 ###

        protected object userState;
        protected object workUserState;
        protected Exception error;
        protected int errorCode;
        protected string errorText;
        protected AsyncTaskCompletedEventHandler completed;
        protected AsyncCallback asyncCompleted;
        protected bool isCancelled;
        protected TaskCompletedStatus status = TaskCompletedStatus.Unknown;

        private readonly object syncRoot = new object();
        private readonly ManualResetEvent asyncWaitHandle = new ManualResetEvent(false);
        private AsyncTaskWorkCallback workCallback;
        private AsyncTaskState state = AsyncTaskState.None;
        private bool isSuccess = true;
        private bool isCompleted;
        private bool started;
        private bool synchronous;
        private IAsyncTaskScheduler scheduler;
        private bool startedByScheduler;
        private int preventCancelCount;
        private bool cancelRequested;
        private IAsyncTask executingTask;
        private int stepCount;
        private int currentStep;

        #endregion

        #region ### 构造析构 ###

        public AsyncTask()
        {
        }

        public AsyncTask(object userState)
        {
            this.userState = userState;
        }

        public AsyncTask(AsyncTaskWorkCallback work, object userState)
        {
            this.workCallback = work;
            this.userState = userState;
        }

        public AsyncTask(AsyncTaskWorkCallback work, object workState, AsyncTaskCompletedEventHandler completed, object userState)
        {
            this.workCallback = work;
            this.workUserState = workState;
            this.completed = completed;
            this.userState = userState;
        }

        public AsyncTask(AsyncTaskCompletedEventHandler completed, object userState)
        {
            this.completed = completed;
            this.userState = userState;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing a task that has not completed cancels it first, so waiters and completion
        /// handlers are still notified.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !isCompleted)
            {
                Cancel();
            }
        }

        #endregion

        #region ### 属性 ###

        public AsyncTaskState State
        {
            get { return state; }
            protected set
            {
                if (state != value)
                {
                    state = value;
                    OnStateChanged(EventArgs.Empty);
                }
            }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            protected set { isSuccess = value; }
        }

        /// <summary>
        /// True once the task has completed, without error flag and without cancel.
        /// </summary>
        public bool IsSuccessCompleted
        {
            get { return isCompleted && isSuccess && !isCancelled; }
        }

        public bool IsCancelled
        {
            get { return isCancelled; }
        }

        public virtual object Result
        {
            get { return null; }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// The explicit text, else the message of Error.
        /// </summary>
        public string ErrorText
        {
            get
            {
                if (string.IsNullOrEmpty(errorText) && error != null)
                {
                    return error.Message;
                }
                return errorText;
            }
            set { errorText = value; }
        }

        public Exception Error
        {
            get { return error; }
            set { error = value; }
        }

        public TaskCompletedStatus CompletedStatus
        {
            get { return status; }
        }

        /// <summary>
        /// True while the work runs on the thread that called Start(true).
        /// </summary>
        public bool Synchronous
        {
            get { return synchronous; }
        }

        /// <summary>
        /// Number of steps that IncStep and ExecuteTask spread the progress over.
        /// </summary>
        public int StepCount
        {
            get { return stepCount; }
            set { stepCount = value; }
        }

        public object AsyncState
        {
            get { return userState; }
        }

        /// <summary>
        /// Set when the task has completed and its handlers have run; Reset clears it.
        /// </summary>
        public EventWaitHandle AsyncWaitHandle
        {
            get { return asyncWaitHandle; }
        }

        WaitHandle IAsyncResult.AsyncWaitHandle
        {
            get { return asyncWaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return synchronous; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        #endregion

        #region ### 启动与工作 ###

        public bool Start()
        {
            return Start(false);
        }

        public bool Start(bool synchronous)
        {
            return Start(synchronous, workUserState);
        }

        /// <summary>
        /// Starts the work once. A task handed to a scheduler asks the scheduler, which starts it
        /// through StartByScheduler when a slot is free; Start(true) runs it on this thread.
        /// </summary>
        public bool Start(bool synchronous, object workUserState)
        {
            IAsyncTaskScheduler taskScheduler = null;
            lock (syncRoot)
            {
                if (started || isCompleted)
                {
                    return false;
                }
                this.workUserState = workUserState;
                this.synchronous = synchronous;
                if (!synchronous && scheduler != null)
                {
                    taskScheduler = scheduler;
                }
                else
                {
                    started = true;
                }
            }

            if (taskScheduler != null)
            {
                return taskScheduler.StartSchedule(this);
            }

            Run();
            return true;
        }

        /// <summary>
        /// Accepts a scheduler for a task that has not started yet; the task then waits for it.
        /// </summary>
        public bool BeginSchedule(IAsyncTaskScheduler scheduler)
        {
            lock (syncRoot)
            {
                if (started || isCompleted || this.scheduler != null)
                {
                    return false;
                }
                this.scheduler = scheduler;
            }
            State = AsyncTaskState.Waiting;
            return true;
        }

        /// <summary>
        /// Called by the scheduler when the task gets a slot. The scheduler hears of the end through
        /// OnTaskCompleted, at once when the task had already completed (e.g. cancelled while queued).
        /// </summary>
        public void StartByScheduler(IAsyncTaskScheduler scheduler)
        {
            bool run, done;
            lock (syncRoot)
            {
                startedByScheduler = true;
                done = isCompleted;
                run = !done && !started;
                if (run)
                {
                    started = true;
                    synchronous = false;
                }
            }

            if (done)
            {
                scheduler.OnTaskCompleted(this);
            }
            else if (run)
            {
                Run();
            }
        }

        private void Run()
        {
            State = AsyncTaskState.Working;
            if (synchronous)
            {
                DoWork();
            }
            else
            {
                Thread thread = new Thread(DoWork);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void DoWork()
        {
            bool result;
            Exception ex = null;
            try
            {
                result = OnWork(workUserState);
            }
            catch (Exception e)
            {
                result = false;
                ex = e;
                Trace.WriteLine(e.ToString(), "AsyncTask.OnWork");
            }

            DoComplete(result && isSuccess, ex);
        }

        /// <summary>
        /// The work of the task. The default runs the work callback given to the constructor, and
        /// without one returns IsSuccess.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            AsyncTaskWorkCallback work = workCallback;
            if (work != null)
            {
                return work(this, workUserState);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Makes a completed task ready to start again.
        /// </summary>
        protected void Reset()
        {
            lock (syncRoot)
            {
                isCompleted = false;
                started = false;
                startedByScheduler = false;
                isCancelled = false;
                cancelRequested = false;
                isSuccess = true;
                status = TaskCompletedStatus.Unknown;
                error = null;
                errorCode = 0;
                errorText = null;
                stepCount = 0;
                currentStep = 0;
                asyncWaitHandle.Reset();
            }
            State = AsyncTaskState.None;
        }

        /// <summary>
        /// Sleeps in short slices and returns early when the task is cancelled.
        /// </summary>
        protected void Sleep(int millisecondsTimeout)
        {
            int start = Environment.TickCount;
            while (!isCancelled)
            {
                int left = millisecondsTimeout - (Environment.TickCount - start);
                if (left <= 0)
                {
                    break;
                }
                Thread.Sleep(Math.Min(left, 50));
            }
        }

        #endregion

        #region ### 完成 ###

        protected void DoComplete()
        {
            DoComplete(isSuccess);
        }

        protected void DoComplete(bool success)
        {
            DoComplete(success, null);
        }

        protected void DoComplete(bool success, Exception ex)
        {
            if (ex != null && !isCompleted)
            {
                error = ex;
                if (errorCode == 0)
                {
                    errorCode = ex.HResult;
                }
            }
            FireCompleted(success);
        }

        /// <summary>
        /// Completes the task once: sets the outcome and status, runs OnCompleted (the Completed
        /// handlers and the AsyncCallback), sets AsyncWaitHandle and tells the scheduler.
        /// Later calls do nothing.
        /// </summary>
        public void FireCompleted(bool success)
        {
            bool notifyScheduler;
            lock (syncRoot)
            {
                if (isCompleted)
                {
                    return;
                }
                isCompleted = true;
                isSuccess = success && !isCancelled;
                if (status == TaskCompletedStatus.Unknown)
                {
                    status = isCancelled ? TaskCompletedStatus.Cancelled
                        : (isSuccess ? TaskCompletedStatus.Success : TaskCompletedStatus.Failed);
                }
                notifyScheduler = startedByScheduler && scheduler != null;
            }

            State = AsyncTaskState.Completed;
            try
            {
                OnCompleted(GetCompletedEventArgs());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "AsyncTask.OnCompleted");
            }
            State = AsyncTaskState.End;
            asyncWaitHandle.Set();

            if (notifyScheduler)
            {
                scheduler.OnTaskCompleted(this);
            }
        }

        public AsyncTaskCompletedEventArgs GetCompletedEventArgs()
        {
            object result = null;
            try
            {
                result = Result;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "AsyncTask.Result");
            }
            return new CAsyncTaskCompletedEventArgs(this, userState, result, status, errorCode, ErrorText, error);
        }

        /// <summary>
        /// Raises Completed, then calls the AsyncCallback.
        /// </summary>
        protected virtual void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            AsyncTaskCompletedEventHandler handler = completed;
            if (handler != null)
            {
                handler(this, e);
            }
            AsyncCallback callback = asyncCompleted;
            if (callback != null)
            {
                callback(this);
            }
        }

        #endregion

        #region ### 取消 ###

        /// <summary>
        /// Marks the task cancelled, raises Canceling, cancels the child being executed and
        /// completes the task as not successful. Between BeginPreventCancel and EndPreventCancel
        /// the request is only noted.
        /// </summary>
        public virtual void Cancel()
        {
            IAsyncTask child;
            lock (syncRoot)
            {
                if (isCompleted || isCancelled)
                {
                    return;
                }
                if (preventCancelCount > 0)
                {
                    cancelRequested = true;
                    return;
                }
                isCancelled = true;
                child = executingTask;
            }

            OnCanceling(EventArgs.Empty);
            if (child != null)
            {
                child.Cancel();
            }
            FireCompleted(false);
        }

        public void BeginPreventCancel()
        {
            lock (syncRoot)
            {
                preventCancelCount++;
            }
        }

        /// <summary>
        /// Ends one BeginPreventCancel. When the last one ends, a cancel asked for meanwhile is
        /// carried out if cancel is true, else dropped.
        /// </summary>
        public void EndPreventCancel(bool cancel)
        {
            bool doCancel = false;
            lock (syncRoot)
            {
                if (preventCancelCount > 0)
                {
                    preventCancelCount--;
                }
                if (preventCancelCount == 0)
                {
                    doCancel = cancel && cancelRequested;
                    cancelRequested = false;
                }
            }
            if (doCancel)
            {
                Cancel();
            }
        }

        #endregion

        #region ### 等待 ###

        public bool WaitDone()
        {
            return WaitDone(-1);
        }

        public virtual bool WaitDone(int millisecondsTimeout)
        {
            OnWaiting(EventArgs.Empty);
            return asyncWaitHandle.WaitOne(millisecondsTimeout, false);
        }

        /// <summary>
        /// Waits until the task has completed; cancelling this task cancels it.
        /// </summary>
        /// <returns>whether the task completed successfully</returns>
        public bool WaitTaskDone(IAsyncTask task)
        {
            if (task == null)
            {
                return false;
            }
            // IsCompleted is checked as well, since an override of WaitDone may return its
            // success instead of being done.
            while (!task.WaitDone(100) && !task.IsCompleted)
            {
                if (isCancelled)
                {
                    task.Cancel();
                    break;
                }
            }
            return task.IsSuccessCompleted;
        }

        /// <summary>
        /// Runs the task to its end (on this thread unless it is already started or scheduled),
        /// maps its progress into the current step and takes over its error when it fails.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task)
        {
            if (task == null || isCancelled)
            {
                return false;
            }

            IProgressChangedEventHandler handler = OnExecuteTaskProgress;
            task.ProgressChanged += handler;
            lock (syncRoot)
            {
                executingTask = task;
            }
            try
            {
                AsyncTask asyncTask = task as AsyncTask;
                if (asyncTask != null && asyncTask.State == AsyncTaskState.None)
                {
                    asyncTask.Start(true);
                }
                bool success = WaitTaskDone(task);
                if (!success && error == null && errorCode == 0 && string.IsNullOrEmpty(errorText))
                {
                    error = task.Error;
                    errorCode = task.ErrorCode;
                    errorText = task.ErrorText;
                }
                return success;
            }
            finally
            {
                lock (syncRoot)
                {
                    executingTask = null;
                }
                task.ProgressChanged -= handler;
            }
        }

        private void OnExecuteTaskProgress(object sender, IProgressChangedEventArgs e)
        {
            int percent = Math.Min(100, e.ProgressPercentage);
            if (stepCount > 0)
            {
                percent = (currentStep * 100 + percent) / stepCount;
            }
            OnProgress(percent, e.UserState);
        }

        /// <summary>
        /// Waits until every task has completed or the time is up.
        /// </summary>
        public static bool WaitAll(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            int start = Environment.TickCount;
            foreach (IAsyncTask task in tasks)
            {
                int wait = -1;
                if (millisecondsTimeout >= 0)
                {
                    wait = Math.Max(0, millisecondsTimeout - (Environment.TickCount - start));
                }
                task.WaitDone(wait);
                if (!task.IsCompleted)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Waits until one of the tasks has completed and returns it; null when the time is up or
        /// there is no task.
        /// </summary>
        public static IAsyncTask WaitAny(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            if (tasks == null || tasks.Length == 0)
            {
                return null;
            }
            WaitHandle[] handles = new WaitHandle[Math.Min(tasks.Length, 64)];
            for (int i = 0; i < handles.Length; i++)
            {
                handles[i] = tasks[i].AsyncWaitHandle;
            }
            int start = Environment.TickCount;
            while (true)
            {
                foreach (IAsyncTask task in tasks)
                {
                    if (task.IsCompleted)
                    {
                        return task;
                    }
                }
                int wait = 50;
                if (millisecondsTimeout >= 0)
                {
                    int left = millisecondsTimeout - (Environment.TickCount - start);
                    if (left <= 0)
                    {
                        return null;
                    }
                    wait = Math.Min(wait, left);
                }
                WaitHandle.WaitAny(handles, wait, false);
            }
        }

        #endregion

        #region ### 进度 ###

        public void IncStepCount(int count)
        {
            stepCount += count;
        }

        /// <summary>
        /// Finishes one step and reports the progress of the finished steps.
        /// </summary>
        public void IncStep()
        {
            int step = Interlocked.Increment(ref currentStep);
            if (stepCount > 0)
            {
                OnProgress(step * 100 / stepCount);
            }
        }

        protected void OnProgress(int progressPercentage)
        {
            OnProgress(progressPercentage, userState);
        }

        protected void OnProgress(int progressPercentage, object state)
        {
            OnProgress(new CancelableProgressChangedEventArgs(Math.Min(progressPercentage, 100), state));
        }

        /// <summary>
        /// Raises ProgressChanged; a handler that sets Cancel cancels the task.
        /// </summary>
        protected virtual void OnProgress(CancelableProgressChangedEventArgs e)
        {
            IProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, e);
            }
            if (e.Cancel)
            {
                Cancel();
            }
        }

        #endregion

        #region ### 事件 ###

        public event IProgressChangedEventHandler ProgressChanged;

        public event AsyncTaskCompletedEventHandler Completed
        {
            add
            {
                // A handler added after completion is called asynchronously, so none is missed.
                lock (syncRoot)
                {
                    if (!isCompleted)
                        completed += value;
                    else if (value != null)
                        ThreadPool.QueueUserWorkItem(delegate { value(this, GetCompletedEventArgs()); });
                }
                OnHandleCompletedEvent(value);
            }
            remove
            {
                lock (syncRoot)
                {
                    completed -= value;
                }
            }
        }

        public event EventHandler Canceling;

        public event EventHandler StateChanged;

        /// <summary>
        /// Occurs when someone starts to wait on the task.
        /// </summary>
        public event EventHandler Waiting;

        /// <summary>
        /// Called after a handler has been added to Completed.
        /// </summary>
        protected virtual void OnHandleCompletedEvent(AsyncTaskCompletedEventHandler e)
        {
        }

        protected virtual void OnCanceling(EventArgs e)
        {
            EventHandler handler = Canceling;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnStateChanged(EventArgs e)
        {
            EventHandler handler = StateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnWaiting(EventArgs e)
        {
            EventHandler handler = Waiting;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
