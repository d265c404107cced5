/*
 * Waits on a set of tasks and completes according to ParallelResult. In All mode it waits for
 * every task and fails if any did not succeed. In OneSuccess and OneFailure modes it completes as
 * soon as any task finishes. With oneTask set, OneSuccess succeeds only if oneTask finished first
 * and successfully, and OneFailure only if a different task did. Result forwards the first
 * finished task's result.
 */
using System.Collections.Generic;

namespace Syromex.AppFramework.Tasks
{
    public class ParallelAsyncTask : AsyncTask, IMultiAsyncTask
    {
        public enum ParallelResult
        {
            All = 0,
            OneSuccess = 1,
            OneFailure = 2
        }

        public ParallelAsyncTask(IAsyncTask[] tasks, ParallelResult parallelResult,
            IAsyncTask oneTask, AsyncTaskCompletedEventHandler completed, object userState)
            : base(completed, userState)
        {
            if (tasks != null)
                this.tasks = new List<IAsyncTask>(tasks);
            else
                this.tasks = new List<IAsyncTask>();

            this.parallelResult = parallelResult;
            this.oneTask = oneTask;
        }

        /// <summary>
        /// Cancels every child task, then drops the list before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (IAsyncTask task in tasks)
            {
                task.Cancel();
            }

            tasks = null;

            base.Dispose(disposing);
        }

        public void Add(IAsyncTask task)
        {
            tasks.Add(task);
        }

        protected override bool OnWork(object workUserState)
        {
            return WaitDone();
        }

        public override bool WaitDone(int millisecondsTimeout)
        {
            if (parallelResult == ParallelResult.All)
            {
                // If WaitAll times out, nothing is completed and the method returns the current
                // IsSuccessCompleted.
                bool isDone = WaitAll(tasks.ToArray(), millisecondsTimeout);
                if (isDone)
                {
                    foreach (IAsyncTask task in tasks)
                    {
                        if (!task.IsSuccessCompleted)
                        {
                            this.IsSuccess = false;
                        }
                    }

                    this.DoComplete();
                }
            }
            else
            {
                // Example: OneSuccess with oneTask A, where B finishes first and successfully. The
                // flag becomes true and false, which is false. B's error fields are copied and the
                // task completes as failed.
                IAsyncTask doneOne = WaitAny(tasks.ToArray(), millisecondsTimeout);
                if (doneOne != null)
                {
                    resultTask = doneOne;
                    bool isSuceess = doneOne.IsSuccessCompleted;
                    if (oneTask != null)
                    {
                        if (parallelResult == ParallelResult.OneSuccess)
                        {
                            isSuceess &= (doneOne == oneTask);
                        }
                        else
                        {
                            isSuceess &= (doneOne != oneTask);
                        }

                        if (!isSuceess && doneOne != null)
                        {
                            this.errorText = doneOne.ErrorText;
                            this.errorCode = doneOne.ErrorCode;
                            this.error = doneOne.Error;
                        }
                    }

                    this.DoComplete(isSuceess);
                }
                else if (millisecondsTimeout == -1)
                {
                    // Only an infinite wait (-1) that returns no task completes as failed. A
                    // finite timeout leaves the task incomplete, so WaitDone can be called again.
                    this.DoComplete(false); 
                }
            }

            return IsSuccessCompleted;
        }

        public override object Result
        {
            get
            {
                // In All mode resultTask is never set, and before success the base Result is
                // returned.
                if (resultTask != null && IsSuccessCompleted)
                {
                    if (resultTask != null)
                        return resultTask.Result;
                }

                return base.Result;
            }
        }

        /// <summary>
        /// Returns the live list, so tasks added through it are included in later waits.
        /// </summary>
        public IList<IAsyncTask> Tasks
        {
            get { return tasks; }
        }

        IAsyncTask[] IMultiAsyncTask.Tasks
        {
            get { return tasks.ToArray(); }
        }

        List<IAsyncTask> tasks;
        ParallelResult parallelResult;
        IAsyncTask oneTask;
        IAsyncTask resultTask;
    }
}
