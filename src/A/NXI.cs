/*
 * Groups several QPI tasks into one TPI. Without a trigger it waits for all of them; with a
 * trigger it waits for the first one to finish and takes that task's outcome. Tasks can be added
 * later through DL(QPI). DL(int) waits and settles the group's result, and GL then reads that
 * result from the first finished task.
 */
using System.Collections.Generic;

namespace A
{
    public partial class NXI : TPI, PXI
    {
        private List<QPI> tasks;
        private XXI trigger;
        private QPI forgetTask;
        private QPI firstTask;

        public NXI(QPI[] tasks, XXI trigger, QPI forgetTask, NPI target, object progressObject) : base(target, progressObject)
        {
            if (tasks == null)
            {
                this.tasks = new List<QPI>();
            }
            else
            {
                // Copies the array so that later changes to the caller's array don't affect the
                // group.
                this.tasks = new List<QPI>(tasks);
            }
            this.trigger = trigger;
            this.forgetTask = forgetTask;
        }

        /// <summary>
        /// Calls JL on every task before it swaps the list for AHI.I and passes on to the base.
        /// </summary>
        protected override void DL(bool closeDownTrigger)
        {
            foreach (var task in tasks)
            {
                task.JL();
            }
            tasks = AHI.I;
            base.DL(closeDownTrigger);
        }

        public void DL(QPI task)
        {
            tasks.Add(task);
        }

        protected override bool DL(object state)
        {
            return AL();
        }

        public override bool DL(int interval)
        {
            if (trigger == default(XXI))
            {
                bool allCompleted = ZL(tasks.ToArray(), interval);
                if (allCompleted)
                {
                    foreach (var task in tasks)
                    {
                        // EL(false) runs once for each task whose OL is false, so a single such
                        // task is enough.
                        if (!task.OL)
                        {
                            EL(false);
                        }
                    }
                    tc();
                }
            }
            else
            {
                QPI completed = DL(tasks.ToArray(), interval);
                if (completed == null)
                {
                    // With any other interval, a null result leaves KL uncalled.
                    if (interval == -1)
                    {
                        KL(false);
                    }
                }
                else
                {
                    firstTask = completed;
                    bool result = completed.OL;
                    if (forgetTask != null)
                    {
                        // With trigger XXI.Z the group succeeds only when forgetTask finishes
                        // first; with any other trigger, forgetTask finishing first makes it fail.
                        // In both cases the first task's OL must also be true.
                        if (trigger == XXI.Z)
                        {
                            result &= completed == forgetTask;
                        }
                        else
                        {
                            result &= completed != forgetTask;
                        }

                        if (!result)
                        {
                            // On failure the group takes the finished task's NL, XL and IL values.
                            ac = completed.NL;
                            base.Z = completed.XL;
                            ad = completed.IL;
                        }
                    }
                    KL(result);
                }
            }

            return QW();
        }

        public override object GL()
        {
            if (firstTask != null && QW())
            {
                return firstTask.SL;
            }
            return base.GL();
        }

        /// <summary>
        /// Returns the live list, so changes a caller makes affect the group; the PXI version
        /// returns a copy.
        /// </summary>
        public IList<QPI> DL()
        {
            return tasks;
        }

        QPI[] PXI.DL()
        {
            return tasks.ToArray();
        }
    }
}
