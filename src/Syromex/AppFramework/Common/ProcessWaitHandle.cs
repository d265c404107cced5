/*
 * Wraps a native process handle in a WaitHandle so callers can wait for the process to end, wait
 * until it is ready for input, terminate it, or read its exit code. Every operation goes through
 * the SafeWaitHandle built in the constructor, and its owned flag decides whether disposing this
 * object also closes the native handle. The native calls receive the raw handle from that
 * SafeWaitHandle through NativeMethods.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
namespace Syromex.AppFramework.Common
{
    public class ProcessWaitHandle : WaitHandle
    {
        public ProcessWaitHandle(IntPtr handle, bool owned)
        {
            SafeWaitHandle = new SafeWaitHandle(handle, owned);
        }

        public bool WaitForExit()
        {
            return base.WaitOne();
        }

        public bool WaitForExit(int milliseconds)
        {
            // The false argument means the wait does not exit a synchronization context first. The
            // call returns false when the time runs out before the process ends.
            return base.WaitOne(milliseconds,false);
        }

        public bool WaitForInputIdle()
        {
            // -1 is the infinite timeout.
            return WaitForInputIdle(-1);
        }

        public bool WaitForInputIdle(int milliseconds)
        {
            bool ret = false;
            System.Threading.Thread.Sleep(1);
            try
            {
                // At most ten attempts are made. Only the WAIT_FAILED branch with the error
                // handled below loops again, after a 100 ms pause, so repeated retries add about
                // one second of sleep on top of the waits themselves. If every attempt retries,
                // ret stays false.
                for (int i = 0; i < 10; i++)
                {
                    bool retry = false;
                    int res = NativeMethods.WaitForInputIdle(SafeWaitHandle.DangerousGetHandle(), milliseconds);
                    switch (res)
                    {
                        case 0: // WAIT_OBJECT_0
                            ret = true;
                            break;
                        case 258: // WAIT_TIMEOUT
                            ret = false;
                            break;
                        default:
                            // this could be a bit funky, since WAIT_FAILED is 0xFFFFFFFF, but the return type is an int, so WAIT_FAILED==-1

                            // We get WAIT_FAILED if the thread we are waiting on has not yet created a message queue -- in that case, we should
                            // retry.
                            int err = Marshal.GetLastWin32Error();
                            if (err == 1471)
                            {
                                System.Threading.Thread.Sleep(100);
                                retry = true;
                            }
                            //There was nothing to unblock us.
                            else
                            {
                                throw new Win32Exception();
                            }

                            break;
                    }
                    if (!retry)
                        break;
                }
            }
            catch (Exception ex)
            {
                // The Win32Exception thrown above is caught and logged here, so callers get false
                // instead of an exception.
                Loger.Write(ex);
            }
            return ret;
        }

        public void Kill()
        {
            // The terminated process receives -1 as its exit code. A failed call surfaces as a
            // Win32Exception that carries the last Win32 error.
            if (!NativeMethods.TerminateProcess(SafeWaitHandle.DangerousGetHandle(),
                        -1))
            {
                throw new Win32Exception();
            }
        }

        public int ExitCode
        {
            get
            {
                // The wait has no time limit, so reading this property on a running process blocks
                // until it ends rather than throwing.
                bool exited = WaitForExit(-1);
                if (exited)
                {
                    int res;
                    NativeMethods.GetExitCodeProcess(SafeWaitHandle.DangerousGetHandle(), out res);
                    return res;
                }
                else
                {
                    throw new InvalidOperationException("Still run");
                }
            }
        }
    }
}
