/*
 * Runs a unit of work whose lifecycle is tracked through VPI base states, either on the calling
 * thread or on the thread pool. An attached IXI scheduler can gate the start, and only that
 * scheduler's call to ZL begins the work. The work is the overridable DL(object) followed by an
 * optional VXI action. Other tasks can be waited on or run inline. While that happens, aq holds
 * them; it is reset to GAI.I afterwards, and their code, message, error and outcome are copied
 * back. Progress is aggregated over ap steps, of which Z are completed.
 */
using System;
namespace A;
using System.Threading;

public partial class TPI : API, QPI, System.IDisposable
{
	#region Constructors
	protected void td()
	{
		base.DL(VPI.I);
		o = false;
		z = false;
		aa = RPI.Z;
		ab = 0;
		base.Z = 0;
		ac = CAI.I;
		ad = UAI.I;
	}

	public TPI()
	{
	}

	public TPI(object state)
	{
		q = state;
	}

	public TPI(System.AsyncCallback callback, object state)
	{
		q = state;
		am = callback;
	}

	public TPI(NPI owner, object state) : base(owner, state)
	{
	}

	public TPI(VXI action, object argument):this(action,argument,(NPI)null,JAI.I)
	{
	}

	public TPI(VXI action, object argument, NPI owner, object state) : base(owner, state)
	{
		an = action;
		ao = argument;
	}

	public TPI(VXI action, object argument, System.AsyncCallback callback, object state)
	{
		an = action;
		ao = argument;
		am = callback;
		q = state;
	}
	#endregion

	public override void YL()
	{
		var waiting = aq;
		if (waiting != null)
		{
			foreach (var task in waiting)
				task.JL();
			aq = GAI.I;
		}
		base.JL();
	}
	protected override void DL(System.EventArgs e)
	{
		base.DL(e);
		// When the state is 0 and the run is not synchronous, tc is queued to run on another
		// thread.
		if (SW() == 0 && !p)
		{
			System.Threading.WaitCallback callback = InvokeCompletion;
			callback.BeginInvoke(null, null, JAI.I);
		}
	}
	void InvokeCompletion(object state)
	{
		tc();
	}


	#region Wait
	public bool DL(QPI task, int timeout)
	{
		return DL(task, (QPI[])null, timeout);
	}
	public bool DL(QPI task, QPI[] others)
	{
		return DL(task, others, -1);
	}

	public bool DL(QPI task, QPI[] others, int timeout)
	{
		if (BW())
			return false;
		if (task == null)
			return false;
		if (task == this)
			return false;
		// Progress is forwarded only when this task counts steps. Removing the handler before
		// adding it keeps a single subscription.
		if (StepCount > 0)
		{
			task.ProgressChanged -= new SPI(ZL);
			task.ProgressChanged += new SPI(ZL);
		}
		if (others != null)
			aq = others;
		else
		{
			var waiting = ZAI.I(1);
			waiting[0] = task;
			aq = waiting;
		}
		try
		{
			return task.AL(timeout);
		}
		finally
		{
			task.ProgressChanged -= new SPI(ZL);
			// Results are copied back only if the waited task finished, so a timeout leaves this
			// task's fields unchanged.
			if (task.IsCompleted)
			{
				if (task != null)
				{
					base.Z = task.XL;
					ac = task.NL;
					ad = task.IL;
					if (task.PL)
					{
						aa = task.TL;
						z = task.PL;
					}
				}
			}
			aq = GAI.I;
		}
	}
	public bool GL(QPI task)
	{
		return DL(task, -1);
	}
	public bool ZL(params QPI[] tasks)
	{
		return ZL(tasks, -1);
	}
	public bool ZL(QPI[] tasks, int timeout)
	{
		if (BW())
			return false;
		aq = tasks;
		try
		{
			System.Threading.WaitHandle[] handles = KAI.I((int)EAI.I(tasks));
			int index = 0;
			foreach (var task in tasks)
				handles[index++] = task.AsyncWaitHandle;
			return System.Threading.WaitHandle.WaitAll(handles, timeout, true);
		}
		finally
		{
			aq = GAI.I;
		}
	}
	public QPI DL(params QPI[] tasks)
	{
		return DL(tasks, -1);
	}
	public QPI DL(QPI[] tasks, int timeout)
	{
		if (BW())
			return null;
		aq = tasks;
		try
		{
			System.Threading.WaitHandle[] handles = KAI.I((int)EAI.I(tasks));
			int index = 0;
			foreach (var task in tasks)
				handles[index++] = task.AsyncWaitHandle;
			int signaled = System.Threading.WaitHandle.WaitAny(handles, timeout, true);
			// WaitAny returns the signaled index. For example, when the second of three tasks
			// finishes it returns 1, giving tasks[1]; a timeout yields FAI.I instead.
			return (signaled != System.Threading.WaitHandle.WaitTimeout && signaled >= 0 && signaled < (int)EAI.I(tasks)) ? tasks[signaled] : FAI.I;
		}
		finally
		{
			aq = GAI.I;
		}
	}
	public bool DL(bool synchronous, object argument)
	{
		// Once past the initial state, a second start delegates to AL() instead of running again.
		if (SW() != 0)
			return AL();
		ao = argument;
		p = synchronous;
		// With a scheduler attached, the task is marked VPI.Z and handed over. Execution begins
		// only when that scheduler calls ZL(IXI).
		if (ar == null)
			return StartExecution();
		base.DL(VPI.Z);
		return ar.I(this);
	}
	bool StartExecution()
	{
		ap = 0;
		Z = 0;
		base.DL(VPI.Z);
		if (p)
		{
			Execute(ao);
			return QW();
		}
		else
		{
			System.Threading.WaitCallback callback = Execute;
			bool queued = System.Threading.ThreadPool.QueueUserWorkItem(callback, ao);
			return true;
		}
	}
	internal bool DL(IXI scheduler)
	{
		// A scheduler can only be attached before the task starts, and the return value tells the
		// caller whether it was.
		bool notStarted = SW() == VPI.I;
		if (notStarted)
		{
			ar = scheduler;
			base.DL(VPI.Z);
		}
		return notStarted;
	}
	#endregion
	public bool YL(bool synchronous)
	{
		return DL(synchronous, ao);
	}


	public bool DL(bool synchronous, bool succeeded, bool flag, int code, string message, System.Exception error)
	{
		if (SW() != 0)
			return AL();
		base.EL(TW() & succeeded);
		z = flag;
		if (!succeeded)
		{
			base.Z = code;
			ac = message;
			ad = error;
		}
		return YL(synchronous);
	}

	public bool UL()
	{
		return YL(false);
	}

	public bool ZL(IXI scheduler)
	{
		if (SW() == VPI.Z)
		{
			// Only the attached scheduler may trigger the start, and only while the task is in the
			// VPI.Z state.
			if (ar == scheduler)
				return StartExecution();
		}
		return false;
	}
	#region Connection
	public bool DL(QPI other, object argument)
	{
		var task = YAI.I(other);
		if (task == null || task.IsStarted)
			return GL(other);
		return DL(task, argument);
	}

	public bool ZL(QPI other)
	{
		return DL(other, JAI.I);
	}

	public bool DL(TPI task)
	{
		return DL(task, task.ExecutionState);
	}
	public bool DL(TPI task, object argument)
	{
		if (task == null || task == this || BW())
			return false;

		task.ProgressChanged -= new SPI(ZL);
		task.ProgressChanged += new SPI(ZL);
		try
		{
			var waiting = ZAI.I(1);
			waiting[0] = task;
			aq = waiting;
			if (task.IsStarted)
				return task.AL();
			if (argument == null)
				return task.YL(true);
			return task.DL(true, argument);
		}
		finally
		{
			// Results are copied back in every case, including when the inline run throws.
			task.ProgressChanged -= new SPI(ZL);
			aq = GAI.I;
			base.Z = task.OW();
			ac = task.VW();
			ad = task.PW();
			if (task.BW())
			{
				aa = task.WW();
				z = task.BW();
			}
		}
	}

	void Execute(object argument)
	{
		base.DL(VPI.DL);
		if (!BW() && TW() == 0)
			MW(0);
		try
		{
			if (!BW())
			{
				base.EL(TW() & DL(argument));
				if (an != null)
					base.EL(TW() & an.Invoke(this, argument));
			}
		}
		catch (System.Exception error)
		{
			ad = error;
			ac = error.Message;
			System.Diagnostics.Trace.WriteLine(ac);
			System.Diagnostics.Trace.Write(error.StackTrace);
			// An exception marks the outcome RPI.DL unless it is already RPI.WL.
			if (aa != RPI.WL)
				aa = RPI.DL;
		}
		finally
		{
			if (!o && TW() && TW() < 100 && !BW())
				MW(100);

			base.DL(VPI.LL);
			// tc and the scheduler release both run before the final VPI.WL state is set.
			tc();
			ReleaseScheduler();
			base.DL(VPI.WL);
		}
	}
	void ReleaseScheduler()
	{
		IXI scheduler = ar;
		if (scheduler != null)
		{
			// ar is replaced before notifying, so the scheduler is told after this task is already
			// detached from it.
			ar = HAI.I;
			scheduler.Z(this);
		}
	}
	protected virtual bool DL(object argument)
	{
		base.DL(VPI.DL);
		return TW();
	}
	#endregion
	protected override void DL(IPI status)
	{
		ReleaseScheduler();
		base.DL(VPI.LL);
		// The AsyncCallback runs after the scheduler is released and the state is set to VPI.LL,
		// and before the base handling.
		System.AsyncCallback callback = am;
		if (callback != null)
			callback(this);
		base.DL(status);
	}

	#region Progress
	public void DL(object sender, System.ComponentModel.ProgressChangedEventArgs e)
	{
		EL(e.ProgressPercentage);
	}

	public void ZL(object sender, XPI e)
	{
		EL(e.I);
	}
	public void EL(int percent)
	{
		if (ap > 0)
		{
			int stepPercent = System.Math.Min(100, percent);
			// Completed steps count as full and the current step as a fraction. For example, ap=4,
			// Z=1 and percent 50 give (100+50)/4 = 37.
			int total = System.Math.Min(100, (Z * 100 + stepPercent) / ap);
			MW(total);
		}
	}
	public void te()
	{
		if (Z < ap)
		{
			++Z;
			var percent = System.Math.Min(100, Z * 100 / ap);
			// Progress only moves forward. For example, ap=3 with Z now 2 gives 66, which is
			// reported only if it is larger than the current value.
			if (percent > TW())
				MW(percent);
		}
	}
	public void KL(int count)
	{
		// A zero total is first bumped to 1, so KL(2) on a fresh task gives ap = 3.
		if (ap == 0)
			ap = 1;
		ap += count;
	}
	public void GW()
	{
		if (ap == 0)
			ap = 1;
		++ap;
	} 
	#endregion

	public int StepCount
	{
		get { return ap; }
		set { ap = value; }
	}

	public int CompletedSteps
	{
		get { return Z; }
	}

	public object ExecutionState
	{
		get { return ao; }
	}

	public bool IsStarted
	{
		get { return !(SW() == VPI.I); }
	}
}
