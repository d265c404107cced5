/*
 * Wraps a native handle as a WaitHandle that owns it, so disposing the wait handle closes the
 * native handle. Waits go through WaitOne or WRI.DL, and Terminate and ExitCode call other WRI
 * members on the same handle.
 */
using System;
using System.ComponentModel;
using System.Threading;
namespace A
{
	public class NativeWaitHandle : global::System.Threading.WaitHandle
	{
		public NativeWaitHandle(nint handle)
		{
			base.SafeWaitHandle = new global::Microsoft.Win32.SafeHandles.SafeWaitHandle(handle, true);
		}
		public bool Wait()
		{
			return base.WaitOne();
		}
		public bool Wait(int timeout)
		{
			return base.WaitOne(timeout, false);
		}
		public bool WaitNative()
		{
			return this.WaitNative(-1);
		}
		public bool WaitNative(int timeout)
		{
			// A result of 0 returns true and WaitTimeout returns false; any other value throws
			// Win32Exception with the last Win32 error.
			int result = global::A.WRI.DL(base.SafeWaitHandle.DangerousGetHandle(), timeout);
			if (result == 0)
			{
				return true;
			}
			if (result == WaitTimeout)
			{
				return false;
			}
			throw new global::System.ComponentModel.Win32Exception();
		}
		public void Terminate()
		{
			if (!global::A.WRI.Z(base.SafeWaitHandle.DangerousGetHandle(), -1))
			{
				throw new global::System.ComponentModel.Win32Exception();
			}
		}
		public int ExitCode
		{
			get
			{
				// Wait(0) checks the handle without blocking; an unsignalled handle throws
				// InvalidOperationException.
				if (this.Wait(0))
				{
					int exitCode;
					global::A.WRI.I(base.SafeWaitHandle.DangerousGetHandle(), out exitCode);
					return exitCode;
				}
				throw new global::System.InvalidOperationException(NAI.I(15398));
			}
		}
	}
}
