/*
 * Runs queued AsyncTasks with at most MaxParallelTaskCount in flight. Add queues a task that
 * accepts this scheduler, then StartSchedule moves tasks from the queue into workingTasks and
 * starts them. This continues until the limit is reached or the queue is empty. OnTaskCompleted
 * removes a finished task and schedules again, so the queue drains as slots free up. The queue and
 * working list are read and changed under syncRoot.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using System.Threading;

namespace Syromex.AppFramework.Tasks
{
    public class AsyncTaskParallelScheduler : IAsyncTaskScheduler
    {
        int maxParallelTaskCount;

        Queue<AsyncTask> taskQueue;
        List<AsyncTask> workingTasks;
        int workingTaskCount = 0;
        bool isScheduling = false;

        object syncRoot = new object();

        /// <summary>
        /// The constructor stores the limit without the 1 to 99 check the setter applies. A limit
        /// of zero or less starts nothing.
        /// </summary>
        public AsyncTaskParallelScheduler(int maxParallelTaskCount)
        {
            this.maxParallelTaskCount = maxParallelTaskCount;
        }

        public int MaxParallelTaskCount
        {
            get
            {
                return maxParallelTaskCount;
            }
            set
            {
                // Accepts 1 to 99. Raising the limit starts more queued tasks at once; lowering it
                // does not stop running ones.
                if (value <= 0 || value >= 100)
                {
                    throw new ArgumentOutOfRangeException("MaxParallelTaskCount");
                }

                if (value != maxParallelTaskCount)
                {
                    Interlocked.Exchange(ref maxParallelTaskCount, value);
                    StartSchedule();
                }
            }
        }

        public int WorkingTaskCount
        {
            get
            {
                return workingTaskCount;
            }
        }

        public void Add(AsyncTask task)
        {
            lock (syncRoot)
            {
                // BeginSchedule lets the task refuse this scheduler; a refused task is not queued.
                if (task.BeginSchedule(this))
                {
                    if (taskQueue == null)
                    {
                        taskQueue = new Queue<AsyncTask>();
                    }

                    taskQueue.Enqueue(task);
                    StartSchedule();
                }
            }
        }

        /// <summary>
        /// Removes the task from the queue only, keeping the order of the others; a task that is
        /// already running is unaffected.
        /// </summary>
        public void Remove(AsyncTask task)
        {
            lock (syncRoot)
            {
                if (taskQueue != null && taskQueue.Count > 0)
                {
                    var tasks = taskQueue.ToArray();
                    taskQueue.Clear();
                    foreach (var item in tasks)
                    {
                        if (item != task)
                        {
                            taskQueue.Enqueue(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches running tasks first, then queued ones. The predicate receives null for tasks
        /// that are not a T, so it must accept null.
        /// </summary>
        public T Find<T>(Predicate<T> pred) where T : AsyncTask
        {
            lock (syncRoot)
            {
                if (workingTasks != null)
                {
                    foreach (var task in workingTasks)
                    {
                        T retTask = task as T;
                        if (pred(retTask))
                        {
                            return retTask;
                        }
                    }
                }

                if (taskQueue != null)
                {
                    foreach (var task in taskQueue)
                    {
                        T retTask = task as T;
                        if (pred(retTask))
                        {
                            return retTask;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Called when a task asks to be started. The task is queued unless it is already there,
        /// then scheduling runs. A null task only triggers scheduling, and the method always
        /// returns true.
        /// </summary>
        bool IAsyncTaskScheduler.StartSchedule(AsyncTask task)
        {
            lock (syncRoot)
            {
                if (taskQueue == null)
                {
                    taskQueue = new Queue<AsyncTask>();
                }

                if (task != null && !taskQueue.Contains(task))
                {
                    taskQueue.Enqueue(task);
                }

                StartSchedule();
            }

            return true;
        }

        private void StartSchedule()
        {
            // The lock is re-entrant. If a task started below calls back into the scheduler on the
            // same thread, this flag returns early, and the loop that is already running picks up
            // the new work.
            if (isScheduling)
            {
                return;
            }

            lock (syncRoot)
            {
                isScheduling = true;

                if (workingTasks == null)
                {
                    workingTasks = new List<AsyncTask>();
                }

                try
                {
                    // Example: with limit 2, one running task and three queued, one task is
                    // dequeued and started. The loop then stops with two still queued.
                    while (workingTaskCount < maxParallelTaskCount)
                    {
                        AsyncTask task = null;

                        if (taskQueue != null && taskQueue.Count > 0)
                        {
                            task = taskQueue.Dequeue();
                        }

                        if (task == null)
                        {
                            break;
                        }

                        // The count rises before StartByScheduler, so a completion that arrives
                        // during the start already finds this task counted.
                        Interlocked.Increment(ref this.workingTaskCount);

                        workingTasks.Add(task);
                        task.StartByScheduler(this);
                    }
                }
                finally
                {
                    isScheduling = false;
                }
            }
        }

        void IAsyncTaskScheduler.OnTaskCompleted(AsyncTask task)
        {
            lock (syncRoot)
            {
                if (workingTasks != null)
                    workingTasks.Remove(task);
                // The count drops even when the task was not in workingTasks.
                Interlocked.Decrement(ref this.workingTaskCount);
            }

            // Runs outside the lock, so the freed slot is refilled. StartSchedule takes the lock
            // itself.
            StartSchedule();
        }
    }
}
