/*
 * Runs queued child tasks one after another inside its own work step and reports them as a single
 * task. Children are added before the run. OnWork drains the queue, merges each child's progress
 * into one percentage and, for AsyncTask children, forwards each completion to an optional
 * per-item handler. A child that fails sets IsSuccess to false.
 */
using System;
using System.Collections.Generic;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Tasks
{
    public class MultiAsyncTask : AsyncTask, IMultiAsyncTask
    {
        public MultiAsyncTask(AsyncTaskCompletedEventHandler allComplete,
            object userState)
            : base(allComplete, userState)
        {
            tasks = new Queue<IAsyncTask>();
        }

        public MultiAsyncTask(AsyncTaskCompletedEventHandler allComplete,
            AsyncTaskCompletedEventHandler itemCompleted, object userState)
            : base(allComplete, userState)
        {
            this.itemCompleted = itemCompleted;
            tasks = new Queue<IAsyncTask>();
        }

        /// <summary>
        /// Null tasks are dropped, so they never count toward the progress total.
        /// </summary>
        public void Add(IAsyncTask task)
        {
            if (task == null)
                return;

            tasks.Enqueue(task);
        }

        protected override bool OnWork(object workUserState)
        {
            // The total comes from the queue size at the start; because the queue is drained, a
            // second run finds no work.
            taskCount = tasks.Count;
            procCount = 0;

            while (tasks.Count > 0)
            {
                try
                {
                    IAsyncTask task = tasks.Dequeue();
                    task.ProgressChanged += new IProgressChangedEventHandler(OnTaskProgressChanged);

                    AsyncTask taskInternalObject = task as AsyncTask;

                    if (taskInternalObject != null)
                    {
                        taskInternalObject.Completed += new AsyncTaskCompletedEventHandler(OnItemCompleted);
                        // IsSuccess is read as soon as Start(true) returns.
                        taskInternalObject.Start(true);
                        if (!taskInternalObject.IsSuccess)
                        {
                            // Each failure overwrites the copied error fields, so the error
                            // reported is that of the last failing AsyncTask child.
                            IsSuccess = false;

                            //收集所有子task的出错信息，便于返回
                            error = taskInternalObject.Error;
                            errorCode = taskInternalObject.ErrorCode;
                            ErrorText = taskInternalObject.ErrorText;
                        }
                    }
                    else if (!WaitTaskDone(task))
                    {
                        // Children that are not AsyncTask are waited on through WaitTaskDone, and
                        // their error details are not copied.
                        IsSuccess = false;
                    }
                }
                catch (Exception e)
                {
                    // A child that throws is traced and counted as processed, and IsSuccess is
                    // set to false.
                    System.Diagnostics.Trace.WriteLine("MultiAsync Task Execute Error: " + e.ToString());
                    IsSuccess = false;
                }

                procCount++;
                // Raises the total when more items have been processed than were counted at the
                // start, so the progress divisor never falls below the finished count.
                if (procCount > taskCount) taskCount = procCount; 
            }

            return IsSuccess;
        }

        private void OnTaskProgressChanged(object sender, IProgressChangedEventArgs e)
        {
            int taskProgressPercentage = Math.Min(100, e.ProgressPercentage);
            // Each finished child counts as 100, plus the current child's capped percentage,
            // divided by the total: with 4 children, 1 finished and the current one at 50, (100 +
            // 50) / 4 gives 37.
            int totalProgressPercentage = ((procCount * 100) + taskProgressPercentage) / taskCount;
            this.OnProgress(totalProgressPercentage);
        }

        /// <summary>
        /// The handler is copied to a local first, so the null check and the call see the same
        /// delegate.
        /// </summary>
        protected void OnItemCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            AsyncTaskCompletedEventHandler handler = itemCompleted;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Returns a snapshot of the tasks still queued, which is empty once OnWork has run.
        /// </summary>
        public IAsyncTask[] Tasks
        {
            get { return tasks.ToArray(); }
        }

        //拆分的task总数
        int taskCount;
        //已经处理完毕的个数
        int procCount;
        Queue<IAsyncTask> tasks;
        AsyncTaskCompletedEventHandler itemCompleted;
    }
}
