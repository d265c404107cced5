/*
 * Three task types build on ASL. RTL holds one result value and calls WB whenever HC() is found to
 * be zero. TTL runs a queue of MRL tasks in order and folds their progress into one overall
 * percentage. VTL holds a list of tasks and decides its success from the task that AB reports as
 * last. Tasks must be added to TTL with AB(MRL) before AB(object) drains the queue, while VTL's
 * list can change until a cancel replaces it.
 */
using System;
using System.Diagnostics;

namespace A
{
    public partial class RTL : ASL, MRL
    {
        public RTL(bool zbHandedCalling, object zaState)
        {
            // Here the flag serves as the result that RB returns, as well as being passed to TB.
            this.I = zbHandedCalling;
            this.TB(zbHandedCalling);
            this.q = zaState;
        }

        public RTL(bool zbHandedCalling, object zaValue, object zaState)
        {
            this.I = zaValue;
            this.TB(zbHandedCalling);
            this.q = zaState;
        }

        public RTL(bool zbHandedCalling, string zsValue, TRL zhCompleted, object zaState)
        {
            this.I = zsValue;
            this.TB(zbHandedCalling);
            this.q = zaState;

            // Delegate.Combine adds zhCompleted to any handler already in ae, and when either one
            // is null the other is returned unchanged.
            this.ae = XZL.I(Delegate.Combine(this.ae, zhCompleted));
        }

        public RTL(bool zaHandedCalling, AsyncCallback zmAsyncCallback, object zaState)
        {
            this.I = zaHandedCalling;
            this.TB(zaHandedCalling);
            this.q = zaState;
            this.am = zmAsyncCallback;
        }

        protected override void QB(EventArgs dmEvent)
        {
            base.QB(dmEvent);

            // The idle check runs after every event and every completion, so WB is called whenever
            // one of them leaves HC() at zero.
            this.FinishIfIdle();
        }
        protected override void AB(TRL zhCompleted)
        {
            base.AB(zhCompleted);

            this.FinishIfIdle();
        }
        private void FinishIfIdle()
        {
            if(this.HC() == 0)
            {
                this.WB();
            }
        }

        public override object RB()
        {
            this.FinishIfIdle();
            return this.I;
        }
    }
    public partial class TTL : ASL, STL
    {
        public TTL(TRL zhEventHandler, object zaSender) 
            : base(zhEventHandler, zaSender) 
        {
            this.hj = new System.Collections.Generic.Queue<MRL>();
        }

        public TTL(TRL zhEventHandler, TRL zhProgress, object zaSender) 
            : base(zhEventHandler, zaSender)
        {
            this.hk = zhProgress;

            this.hj = new System.Collections.Generic.Queue<MRL>();
        }

        public void AB(MRL zbTaskQueue)
        {
            if (zbTaskQueue != null)
                this.hj.Enqueue(zbTaskQueue);
        }

        protected override bool AB(object zaValue)
        {
            this.I = this.hj.Count;
            this.Z = 0;

            while (this.hj.Count > 0)
            {
                try
                {
                    MRL tnTaskQueue1 = this.hj.Dequeue();

                    // Subscribing before the task starts means its progress is reported from the
                    // first update.
                    tnTaskQueue1.ProgressChanged += this.OnTaskProgressChanged;
                    ASL toRC_Running1 = EAM.I(tnTaskQueue1);

                    if (toRC_Running1 == null)
                    {
                        // When EAM.I gives no running handle, the task is run through RB directly,
                        // and a false result fails the queue.
                        if (!this.RB(tnTaskQueue1))
                            this.TB(false);
                    }
                    else
                    {
                        toRC_Running1.Completed += this.AB;
                        toRC_Running1.SB(true);

                        // For a failed task, its GC and FC values become this queue's ad and Z,
                        // and its EC result is passed on to TB.
                        if (!((ZRL)toRC_Running1).QC())
                        {
                            this.TB(false);
                            this.ad = toRC_Running1.GC();
                            base.Z = toRC_Running1.FC();

                            this.TB(toRC_Running1.EC());
                        }
                    }
                }
                catch (Exception eaException1)
                {
                    // A failing task is traced and fails the queue, which goes on with the next one.
                    Trace.WriteLine(OAM.I(UZL.I(0x1ABE), eaException1.ToString()));
                    this.TB(false);
                }

                this.Z++;
                if (this.Z > this.I)
                    this.I = this.Z;
            }

            return ((ZRL)this).QC();
        }

        private void OnTaskProgressChanged(object zaSender, SRL zlArgs)
        {
            // The overall percent is the finished tasks times 100, plus the current task's capped
            // percent, divided by I. For example, with I=4, Z=1 and the task at 50, the result is
            // (100+50)/4 = 37. Math.Min caps only values above 100.
            int iO_Index = Math.Min(100, zlArgs.I);
            int iO_ProgressOf90 = (this.Z * 100 + iO_Index);
            int iO_Progress = iO_ProgressOf90 / this.I;

            this.NC(iO_Progress);
        }

        protected void AB(object zaSender, VRL zeArgs)
        {
            // Reading hk once into a local keeps the null check and the Invoke on the same
            // delegate even if the field changes in between.
            TRL thBufferSizeArrived = this.hk;
            if (thBufferSizeArrived != null)
                thBufferSizeArrived.Invoke(zaSender, zeArgs);
        }

        public MRL[] AB()
        {
            // Returns a copy of the tasks still waiting, which during or after AB(object) means
            // only those not yet dequeued.
            return this.hj.ToArray();
        }
    }

    public partial class VTL : ASL, STL
    {
        #region Construction.
        public VTL(
            MRL[] ahTaskQueueArray, 
            VTL.UTL zrExecutingType,
            MRL zbFirstTask,
            TRL zhEventHandler,
            object zaSender) : base(zhEventHandler, zaSender)
        {
            // A null array gives an empty list, and a given array is copied, so later adds leave
            // the caller's array alone.
            this.I = 
                ahTaskQueueArray == null ?  
                new System.Collections.Generic.List<MRL>() : 
                new System.Collections.Generic.List<MRL>(ahTaskQueueArray);

            this.hl = zrExecutingType;
            this.hm = zbFirstTask;
        }
        #endregion

        protected override void AB(bool zbCancel)
        {
            // Each held task gets MB before the list is swapped for YBM.I and the base cancel
            // runs.
            foreach (MRL tnTaskQueue in this.I)
            {
                tnTaskQueue.MB();
            }

            this.I = YBM.I;

            base.AB(zbCancel);
        }

        public void AB(MRL zbTaskQueue)
        {
            this.I.Add(zbTaskQueue);
        }

        protected override bool AB(object zaSender)
        {
            return this.NB();
        }

        public override bool AB(int NkIndexNegtive1)
        {
            // With the default executing type, success needs QB to accept the whole set, and any
            // task whose GB is false fails this one.
            if (this.hl == default(VTL.UTL))
            {
                if (this.QB(this.I.ToArray(), NkIndexNegtive1))
                {
                    foreach (MRL tnTaskQueue in this.I)
                    {
                        if (tnTaskQueue.GB == false)
                            this.TB(false);
                    }

                    this.tc();
                }
                return this.AC();
            }

            MRL tnLastTask = this.AB(this.I.ToArray(), NkIndexNegtive1);
            if (tnLastTask == null)
            {
                // No last task with index -1 counts as failure, while any other index leaves the
                // state for a later call.
                if (NkIndexNegtive1 == -1)
                    this.UB(false);
                return this.AC();
            }

            this.Z = tnLastTask;
            bool foSuccess = tnLastTask.GB;

            // With hm set, type UTL.Z needs the last task to be hm, and every other type needs it
            // not to be. For example, under Z with hm finishing last and GB true, foSuccess stays
            // true.
            if (this.hm != null)
            {
                if (this.hl == VTL.UTL.Z)
                    foSuccess &= tnLastTask == this.hm;
                else
                    foSuccess &= tnLastTask != this.hm;

                if (!foSuccess)
                {
                    // The last task's KB, JB and LB are copied only inside the hm check, so a
                    // failing last task with no hm set is not copied.
                    this.ac = tnLastTask.KB;
                    base.Z = tnLastTask.JB;
                    this.ad = tnLastTask.LB;
                }
            }

            this.UB(foSuccess);
            return this.AC();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override object RB()
        {
            // The last task's IB is returned only when one was recorded and AC() is true, and
            // otherwise the base result is used.
            if (this.Z != null && this.AC())
                return this.Z.IB;

            return base.RB();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public System.Collections.Generic.IList<MRL> AB()
        {
            // Hands out the held list itself, so callers can add or remove tasks, but a cancel
            // replaces the list and leaves such a reference on the old one.
            return this.I;
        }

        [System.Runtime.CompilerServices.SpecialName]
        MRL[] STL.AB()
        {
            // The interface version returns a copy instead.
            return this.I.ToArray();
        }
    }
}
