/*
 * Runs a queue of subtasks one after another inside this task's own run. Each subtask's progress
 * is folded into one overall percentage, and completed results are passed to an optional handler.
 * Tasks are added with DL(QPI); the protected DL(object) then drains the queue, starting TPI
 * subtasks with YL(true) and handing other tasks to GL. A failing subtask or a thrown exception
 * calls EL(false), and the run returns this task's own TW().
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace A
{
    public class SXI : TPI, PXI
    {
        private Queue<QPI> tasks;
        private NPI resultHandler;
        private int totalCount;
        private int processedCount;

        public SXI(NPI target, object progressObject) : base(target, progressObject)
        {
            tasks = new Queue<QPI>();
        }

        public SXI(NPI target, NPI resultHandler, object progressObject) : base(target, progressObject)
        {
            this.resultHandler = resultHandler;
            tasks = new Queue<QPI>();
        }

        public void DL(QPI task)
        {
            if (task != null)
            {
                tasks.Enqueue(task);
            }
        }

        protected override bool DL(object state)
        {
            // Only tasks queued when the run starts count toward the percentage base.
            totalCount = tasks.Count;
            processedCount = 0;
            while (tasks.Count > 0)
            {
                try
                {
                    QPI task = tasks.Dequeue();
                    task.ProgressChanged += ExecuteProgress;

                    TPI rt = task as TPI;
                    if (rt == null)
                    {
                        if (!GL(task))
                        {
                            EL(false);
                        }
                    }
                    else
                    {
                        rt.Completed += ExecuteCompleted;
                        rt.YL(true);
                        if (!((API)rt).TW())
                        {
                            EL(false);
                            ad = rt.PW();
                            base.Z = rt.OW();
                            EL(rt.VW());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(BTI.I(NAI.I(6846), ex.ToString()));
                    EL(false);
                }

                processedCount++;
                // Tasks enqueued during the run can push processedCount past totalCount, so
                // totalCount is raised to keep the percentage at or below 100.
                if (processedCount > totalCount)
                {
                    totalCount = processedCount;
                }
            }

            return ((API)this).TW();
        }

        void ExecuteProgress(object sender, XPI e)
        {
            int progressInt = Math.Min(100, e.I);
            // With 4 tasks, 2 done and the current one at 50, the result is (200 + 50) / 4 = 62.
            int percentComplete = (processedCount * 100 + progressInt) / totalCount;
            MW(percentComplete);
        }

        protected void ExecuteCompleted(object sender, IPI result)
        {
            NPI handler = resultHandler;
            if (handler != null)
            {
                handler(sender, result);
            }
        }

        /// <summary>
        /// The array is a snapshot of tasks still waiting, so it is empty after a completed run.
        /// </summary>
        public QPI[] DL()
        {
            return tasks.ToArray();
        }
    }
}
