/*
 * Runs an external program and captures what it writes, either streaming lines as they arrive or
 * reading both streams whole after exit. Execute starts the process and redirects output and error
 * unless the shell is used. For the WaitForInputIdle or WaitForExit option, it then polls in 200
 * ms steps until timeout, cancellation or exit. Completion is reported through OnExit, once, by
 * whichever comes first: the Exited event or the tail of Execute. In synchronous mode
 * AwaitCompletion gathers the stream text, and OnCompleted hands the collected output to the
 * constructor's callback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorvoFen {
	public class ConsoleProcess : CProcess {
		/// <summary>
		/// Native error code that Execute treats as the user refusing the start, marking the run as
		/// canceled and elevation as refused.
		/// </summary>
		const int ErrorCancelled = 1223;

		/// <summary>
		/// Holds every captured line from both streams; it is also the lock object for the line
		/// handlers, which can run on different threads.
		/// </summary>
		StringBuilder _stdOutBuilder;
		/// <summary>
		/// Error stream text only; OnCompleted uses it as the error message when none was set.
		/// </summary>
		StringBuilder _stdErrBuilder;
		DataReceivedCallback _dataReceivedCallback;
		ProcessOptions _procOptions;
		Process _proc;
		string _procName;
		bool _hasExited;
		int _processId;
		/// <summary>
		/// Set to 1 by the first OnExit call through Interlocked.Exchange, so completion is
		/// reported only once.
		/// </summary>
		int _exitReported;
		/// <summary>
		/// Whole-stream reads that Execute starts only in synchronous mode with redirection;
		/// AwaitCompletion collects their results after exit.
		/// </summary>
		Task<string> _stdOutTask;
		Task<string> _stdErrTask;

		public ConsoleProcess(ProcessStartInfo startInfo, ProcessOptions procOptions)
				: this(procOptions, null, null, UserState.None) {
			StartInfo = startInfo;
			_procOptions = procOptions;
		}

		public ConsoleProcess(ProcessOptions procOptions, LaunchCallback resultCallback, object userState)
				: this(procOptions, null, resultCallback, userState) {
		}

		public ConsoleProcess(ProcessOptions procOptions, DataReceivedCallback dataReceivedCallback, object userState)
				: this(procOptions, dataReceivedCallback, null, userState) {
		}

		public ConsoleProcess(ProcessOptions procOptions, DataReceivedCallback dataReceivedCallback, LaunchCallback resultCallback, object userState)
				: base(resultCallback, userState) {
			_dataReceivedCallback = dataReceivedCallback;
			_procOptions = procOptions;
			_stdOutBuilder = new StringBuilder();
			_stdErrBuilder = new StringBuilder();
		}

		/// <summary>
		/// Raised for each line the process writes to its output or error stream.
		/// </summary>
		public event DataReceivedCallback LineReceived;

		public override object Result {
			get { return Output; }
		}

		public int ProcessId {
			get { return _processId; }
		}

		public bool IsInteractive { get; protected set; }

		public string Output {
			get { return _stdOutBuilder.ToString(); }
		}

		/// <summary>
		/// Only under the WaitForExit option is the process killed; with other options a timeout
		/// leaves it running.
		/// </summary>
		protected override void OnTimeout(bool apiTimeout) {
			base.OnTimeout(apiTimeout);
			if (_procOptions == ProcessOptions.WaitForExit)
				Kill();
		}

		/// <summary>
		/// Kills first only on timeout; Close then releases the Process either way.
		/// </summary>
		protected void CloseInteractive(bool isTimeout) {
			Process proc = _proc;
			if (proc == null)
				return;
			if (isTimeout)
				Kill();
			proc.Close();
		}

		void Kill() {
			Process proc = _proc;
			// Skipped once exit has been seen, so a process known to be gone is not killed again.
			if (proc == null || _hasExited)
				return;
			try {
				proc.Kill();
			}
			catch (InvalidOperationException) {
				// Thrown if the app happens to be already gone
			}
			catch (Exception x) {
				Trace.WriteLine(TextUtil.Join(string.Format(StringTable.Get(7704), _procName), x.Message));
			}
		}

		public override void Cancel() {
			base.Cancel();
			if (_procOptions == ProcessOptions.WaitForExit)
				Kill();
		}

		public bool Launch(bool synchronous, string fileName) {
			ProcessStartInfo ps = new ProcessStartInfo(fileName);
			// No shell and no window, so Execute will redirect both streams.
			ps.CreateNoWindow = true;
			ps.UseShellExecute = false;
			return Launch(synchronous, ps);
		}

		public bool Launch(bool synchronous, ProcessStartInfo ps) {
			return base.Launch(synchronous, (object) ps);
		}

		protected override bool Launch(object ps) {
			Execute((ProcessStartInfo) ps);
			return base.Launch(ps);
		}

		protected virtual void Execute(ProcessStartInfo ps) {
			ReportProgress(0);
			Exception error = Errors.None;
			try {
				// Redirection requires UseShellExecute to be false; with the shell nothing is
				// captured and the stream reads below are skipped.
				if (!ps.UseShellExecute) {
					ps.RedirectStandardOutput = true;
					ps.RedirectStandardError = true;
				}
				_proc = new Process();
				_proc.StartInfo = ps;
				try {
					// Exited is raised only when EnableRaisingEvents is set; a failure here is
					// logged rather than stopping the launch.
					_proc.EnableRaisingEvents = true;
					_proc.Exited += OnProcessExited;
				}
				catch (Exception x) {
					ErrorLog.Write(StringTable.Get(7751), x);
				}
				_proc.OutputDataReceived += OnOutputReceived;
				_proc.ErrorDataReceived += OnErrorReceived;

				if (_proc.Start()) {
					_processId = _proc.Id;
					_procName = Path.GetFileName(ps.FileName);
					// Lines are read asynchronously only when not synchronous; the synchronous
					// path reads the whole streams in the background and collects them in
					// AwaitCompletion once the process exits.
					if (!((ILaunchable) this).IsSynchronous()) {
						if (!ps.UseShellExecute) {
							_proc.BeginOutputReadLine();
							_proc.BeginErrorReadLine();
						}
						OnStarted();
						if (!CheckCanceled()) {
							try {
								_proc.WaitForInputIdle(200);
							}
							catch (InvalidOperationException) {
								// A process without a message loop has no input idle state
							}
						}
					}
					else if (!ps.UseShellExecute) {
						_stdOutTask = _proc.StandardOutput.ReadToEndAsync();
						_stdErrTask = _proc.StandardError.ReadToEndAsync();
					}

					switch (_procOptions) {
					case ProcessOptions.WaitForInputIdle:
						// Inside this loop _hasExited changes only through OnProcessExited, since
						// WaitForInputIdle does not report exit.
						while (!IsTimedOut() && !CheckCanceled() && !_hasExited)
							_proc.WaitForInputIdle(200);
						break;
					case ProcessOptions.WaitForExit:
						while (!IsTimedOut() && !CheckCanceled() && !_hasExited)
							_hasExited = _proc.WaitForExit(200);
						break;
					}
				}
			}
			catch (Win32Exception x) {
				// The start itself failed: the native code becomes the exit code and the process
				// counts as exited before the exception is rethrown.
				_exitCode = x.NativeErrorCode;
				if (_exitCode == ErrorCancelled) {
					_userCanceled = true;
					_ranElevated = ExitElevated.Refused;
				}
				_hasExited = true;
				throw;
			}
			catch (Exception) {
				_hasExited = true;
				throw;
			}

			// Still running: completion is left to OnProcessExited or to AwaitCompletion.
			if (!_hasExited)
				return;

			CheckExitCode();

			try {
				if (!IsTimedOut())
					ReportProgress(100);
				// OnExit may already have run from the Exited event; its guard makes this call do
				// nothing then.
				OnExit(error);
			}
			catch (Exception x) {
				Trace.WriteLine(x.Message);
			}
		}

		protected virtual void OnStarted() {
		}

		public bool WaitForInputIdle(int timeout) {
			return _proc.WaitForInputIdle(timeout);
		}

		/// Waits for the associated process to exit.
		/// <returns>If the process has exited, <see langword="true"/>; otherwise, <see langword="false"/>.</returns>
		/// <param name="millisecondsTimeout">The amount of time, in milliseconds, to wait for the associated process to exit.</param>
		public bool WaitForExit(int millisecondsTimeout) {
			if (!_hasExited)
				_hasExited = _proc.WaitForExit(millisecondsTimeout);
			return _hasExited;
		}

		public override bool AwaitCompletion(int timeoutMS) {
			if (!((ILaunchable) this).IsSynchronous())
				return base.WaitForCompletion(timeoutMS);

			// TickCount differences stay correct across wraparound because int subtraction wraps
			// too. Example: timeoutMS 500 gives about five 100 ms waits; a negative timeout sets
			// no limit.
			int start = Environment.TickCount;
			do {
				_hasExited = _proc.WaitForExit(100);
			} while (!IsTimedOut() && !_hasExited && !CheckCanceled()
				&& (timeoutMS < 0 || Environment.TickCount - start < timeoutMS));

			// Stream results are taken only after exit, because the reads complete only when the
			// process closes the streams.
			if (!_hasExited)
				return _hasExited;

			// Result blocks until the background read ends; error text is also appended to Output,
			// after all standard output.
			if (_proc.StartInfo.RedirectStandardOutput)
				_stdOutBuilder.Append(_stdOutTask.Result);
			if (_proc.StartInfo.RedirectStandardError) {
				string err = _stdErrTask.Result;
				_stdErrBuilder.Append(err);
				_stdOutBuilder.Append(err);
			}
			return _hasExited;
		}

		public bool WaitForOutput(int timeoutMS) {
			// Returns at once when output already exists. In synchronous mode the builder fills
			// only in AwaitCompletion, so this waits for exit, cancel or the time limit.
			if (_stdOutBuilder.Length == 0) {
				int start = Environment.TickCount;
				do {
					_hasExited = _proc.WaitForExit(100);
				} while (!CheckCanceled()
					&& (timeoutMS < 0 || Environment.TickCount - start < timeoutMS)
					&& _stdOutBuilder.Length == 0 && !_hasExited);
			}
			return _stdOutBuilder.Length > 0;
		}

		void OnProcessExited(object sender, EventArgs e) {
			_hasExited = true;
			CheckExitCode();
			OnExit(Errors.None);
		}

		void CheckExitCode() {
			// Any non-zero code marks the operation as failed; code 2 is also recorded as a user
			// cancel with elevation refused.
			if (_proc.ExitCode != 0) {
				_exitCode = _proc.ExitCode;
				if (_exitCode == 2) {
					_userCanceled = true;
					_ranElevated = ExitElevated.Refused;
				}
				SetSucceeded(false);
			}
		}

		void OnErrorReceived(object sender, DataReceivedEventArgs e) {
			// Null Data marks the end of the stream; empty lines are dropped too.
			if (string.IsNullOrEmpty(e.Data))
				return;
			// Output and error events can arrive on separate threads, so the shared builder is
			// locked.
			lock (_stdOutBuilder)
				_stdOutBuilder.AppendLine(e.Data);
			_stdErrBuilder.Append(e.Data);
			OnDataReceived(e.Data);
		}

		void OnOutputReceived(object sender, DataReceivedEventArgs e) {
			if (string.IsNullOrEmpty(e.Data))
				return;
			lock (_stdOutBuilder)
				_stdOutBuilder.AppendLine(e.Data);
			OnDataReceived(e.Data);
		}

		void OnDataReceived(string line) {
			// Copied to a local so an unsubscribe between the null check and the call cannot cause
			// a null invocation.
			DataReceivedCallback handler = LineReceived;
			var msg = new ProcessMessage(null, false, GetUserState(), line);
			if (handler != null)
				handler.Invoke(this, msg);
		}

		void OnExit(Exception x) {
			// Exchange returns the old value, so only the first caller, from the Exited event or
			// Execute's tail, gets past here.
			if (Interlocked.Exchange(ref _exitReported, 1) != 0)
				return;
			bool success = ((IOperationStatus) this).HasSucceeded() && x == null;
			((IOperationStatus) this).Complete(success, x);
		}

		protected override void OnCompleted(CompletionInfo info) {
			if (string.IsNullOrEmpty(GetErrorMessage()) && _stdErrBuilder.Length > 0)
				SetErrorMessage(_stdErrBuilder.ToString());
			// The final message carries the whole Output, unlike LineReceived messages, which
			// carry one line each.
			var msg = new ProcessMessage(GetError(), CheckCanceled(), GetUserState(), Output);
			DataReceivedCallback callback = _dataReceivedCallback;
			if (callback != null)
				callback.Invoke(this, msg);
			base.OnCompleted(info);
		}
	}
}
