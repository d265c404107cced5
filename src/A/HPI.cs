/*
 * Runs an external process as a task. On execution, BXI.Z receives the stored code, start info and
 * flag, and fills the exit code and a native handle. A zero result wraps the handle in an HJI and
 * raises Exited. The task then returns according to the YNI wait mode. Dispose and YL both close
 * the wrapped process after the base work.
 */
namespace A;

public partial class HPI : TPI
{
	#region Constructor
	public HPI(int code, System.Diagnostics.ProcessStartInfo startInfo, bool flag, YNI waitMode, NPI owner, object state) : base(owner, state)
	{
		this.Z = code;
		this.I = startInfo;
		au = waitMode;
		aw = flag;
	}
	#endregion
	HJI process;

	protected override void DL(bool disposing)
	{
		base.DL(disposing);
		if(process!=null)
			process.Close();
	}


	public override void YL()
	{
		base.YL();
		if (process != null)
			process.Close();
	}

	protected override bool DL(object argument)
	{
		int result = BXI.Z(this.Z, this.I, aw,out av,out System.IntPtr handle);
		if (result == 0)
		{
			process = new HJI(handle);

			GL(System.EventArgs.Empty);
			switch (au)
			{
				case YNI.Z: return process.Z();
				case YNI.DL: return process.xf();
				default: return !process.SafeWaitHandle.IsInvalid;
			}
		}
		// ThrowExceptionForHR only throws for failure HRESULTs, so a nonzero success code falls
		// through, is stored in Z, and the task reports false.
		System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(result);
		this.Z = result;
		return false;
	}

	protected virtual void GL(System.EventArgs e)
	{
		var handler = exited;
		if (handler != null) handler(this, e);
	}
	event System.EventHandler exited;
	public event System.EventHandler Exited
	{
		add
		{
			// The add is lock-free: it retries until no other thread has changed exited between
			// the read and the exchange.
			for (System.EventHandler current = exited, expected; ; )
			{
				System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(expected = current, value);
				if ((current = System.Threading.Interlocked.CompareExchange(ref exited, combined, expected)) == expected) break;
			}
		}
		remove
		{
			for (System.EventHandler current = exited, expected; ; )
			{
				System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove(expected = current, value);
				if ((current = System.Threading.Interlocked.CompareExchange(ref exited, remaining, expected)) == expected) break;
			}
		}
	}

	public int ExitCode
	{
		get { return av; }
	}

	public System.IntPtr Handle
	{
		get { var current = this.process;
			if (current != null) return current.SafeWaitHandle.DangerousGetHandle();
			return System.IntPtr.Zero;
		}
	}
}
