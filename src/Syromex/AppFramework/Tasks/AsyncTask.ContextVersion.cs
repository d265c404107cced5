/*
 * Tracks one asynchronous operation's state, cancellation, progress, error and result, and
 * notifies listeners when it completes. Every completion path sets the state or error fields and
 * then reaches Complete(), which builds event arguments and passes them to Finish. Finish marks
 * the task completed under syncRoot, runs OnCompleted (the primary completed delegate, then each
 * callback stored in states) only when IsFinished was false beforehand, and then signals
 * waitHandle. Wait and WaitFor block on AsyncWaitHandle outside the lock. syncRoot guards
 * isCompleted, the states dictionary and waitHandle.
 */
namespace Syromex.AppFramework.Tasks
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Threading;

	/// <summary>
	/// 为任务提供通用实现。
	/// </summary>
	[ComSourceInterfaces(typeof(IAsyncTaskHandlers))]
	public partial class AsyncTask : AsyncTaskContext, IAsyncTask
	{
		/// <summary>
		/// 初始化 <see cref="Syromex.AppFramework.Tasks.AsyncTask"/> 类的新实例。
		/// </summary>
		public AsyncTask()
		{
			// A new task starts as Succeeded, so IsSucceeded is true until a failure or
			// cancellation changes the state.
			this.state = AsyncTaskState.Succeeded;
			// Maps each completion callback to the argument passed back to it. Because the
			// delegate is the key, adding the same delegate again keeps its first argument.
			this.states = new Dictionary<AsyncCompleted, object>();
		}

		/// <summary>
		/// 使用指定的方法初始化 <see cref="Syromex.AppFramework.Tasks.AsyncTask"/> 类的新实例。
		/// </summary>
		/// <param name="method">异步操作完成后调用的异步操作完成方法。</param>
		/// <param name="argument">方法的参数。</param>
		public AsyncTask(AsyncCompleted method, object argument)
			: this()
		{
			// This delegate runs in OnCompleted before the callbacks registered through
			// AddCompleted.
			this.completed = method;
			this.operationArgument = argument;
		}

		/// <summary>
		/// 释放由 <see cref="Syromex.AppFramework.Tasks.AsyncTask"/> 实例使用的所有资源。
		/// </summary>
		/// <param name="disposing">如果同时释放托管资源和非托管资源，则为 true；如果只释放非托管资源，则为 false。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// An unfinished task is cancelled before base disposal, so Canceling fires first.
				// For synchronous tasks, completion handlers also run before the base is disposed.
				if (!this.isCompleted)
				{
					this.Cancel();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// 请求取消挂起的操作。
		/// </summary>
		public virtual void Cancel()
		{
			// Together, these two early returns make repeated Cancel calls do nothing.
			if (this.IsFinished())
			{
				return;
			}

			if (this.isCanceled)
			{
				return;
			}

			// The flag is set before Canceling is raised, so handlers already see the task as
			// cancelled. A handler that calls Cancel again returns at the check above.
			this.isCanceled = true;
			this.state = AsyncTaskState.Canceled;
			this.OnCanceling(EventArgs.Empty);

			// Synchronous tasks complete on the calling thread. Default or NonBlocking behavior
			// queues completion to the thread pool, so Cancel returns before completion handlers
			// run. Any other behavior does not complete the task here.
			if (this.synchronously)
			{
				this.Complete();
			}
			else if (this.behavior == default(AsyncTaskBehavior) || this.behavior == AsyncTaskBehavior.NonBlocking)
			{
				ThreadPool.QueueUserWorkItem(this.CompleteOnThreadPool);
			}
		}

		/// <summary>
		/// 在线程池上完成任务。
		/// </summary>
		/// <param name="stateInfo">未使用。</param>
		private void CompleteOnThreadPool(object stateInfo)
		{
			this.Complete();
		}

		/// <summary>
		/// 分段等待，直到任务结束、被关闭或超过指定的时间。
		/// </summary>
		/// <param name="timeoutMilliseconds">等待的毫秒数。</param>
		public void WaitFor(int timeoutMilliseconds)
		{
			// -1 (infinite) is at most 500, so it waits once with no limit. Longer timeouts are
			// split into 500 ms slices so that closing or finishing is noticed between them.
			// Unlike Wait, this method never raises Waiting.
			if (timeoutMilliseconds <= 500)
			{
				this.WaitCore(timeoutMilliseconds);
				return;
			}

			// The last slice can overrun. With 1200 ms, the loop may run three 500 ms slices,
			// blocking for up to about 1500 ms.
			int start = Environment.TickCount;
			while (!this.IsClosed() && !this.IsFinished() && Environment.TickCount - start < timeoutMilliseconds)
			{
				this.WaitCore(500);
			}
		}

		/// <summary>
		/// 导致调用线程等待任务完成。
		/// </summary>
		/// <returns>如果任务已完成，则为 true；否则为 false。</returns>
		public bool Wait()
		{
			// -1 makes WaitOne block without a timeout.
			return this.Wait(-1);
		}

		/// <summary>
		/// 导致调用线程等待任务完成。
		/// </summary>
		/// <param name="timeoutMilliseconds">等待信号的毫秒数；如果为 -1，表示无限期等待。</param>
		/// <returns>如果任务已完成，则为 true；否则为 false。</returns>
		public virtual bool Wait(int timeoutMilliseconds)
		{
			// Waiting is raised on the calling thread before it blocks.
			this.OnWaiting(EventArgs.Empty);
			return this.WaitCore(timeoutMilliseconds);
		}

		/// <summary>
		/// 等待并获取任务的返回值。
		/// </summary>
		/// <param name="timeoutMilliseconds">等待信号的毫秒数；如果为 -1，表示无限期等待。</param>
		/// <returns>任务的返回值；如果等待未成功，则为 null。</returns>
		public object WaitAndGetValue(int timeoutMilliseconds)
		{
			// Null is returned both on timeout and when the result itself is null, so callers
			// cannot tell these cases apart.
			if (this.Wait(timeoutMilliseconds))
			{
				return this.GetResult();
			}

			return null;
		}

		private bool WaitCore(int timeoutMilliseconds)
		{
			WaitHandle handler = null;

			// The handle is read under the same lock that Finish holds when it signals. WaitOne
			// then runs outside the lock, so Finish can take the lock and set the handle.
			lock (this.syncRoot)
			{
				if (!this.IsFinished() && !this.IsClosed())
				{
					handler = this.AsyncWaitHandle;
				}
			}

			if (handler != null)
			{
				// The return value of WaitOne is ignored. Both a timeout and a signal fall through
				// to the IsDone check.
				handler.WaitOne(timeoutMilliseconds, false);
			}

			return this.IsDone();
		}

		/// <summary>
		/// 当取消操作时引发 <see cref="Canceling"/> 事件。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="System.EventArgs"/> 类的实例。</param>
		protected virtual void OnCanceling(EventArgs e)
		{
			// Copying the delegate to a local means an unsubscribe between the null check and the
			// call cannot leave a null to invoke.
			EventHandler handler = this.Canceling;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// 当任务状态改变时引发 <see cref="StateChanged"/> 事件。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="System.EventArgs"/> 类的实例。</param>
		protected virtual void OnStateChanged(EventArgs e)
		{
			EventHandler handler = this.StateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// 设置异步操作的进度信息。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="Syromex.AppFramework.Tasks.AsyncProgressChangedEventArgs"/> 类的实例。</param>
		public void SetProgress(AsyncProgressChangedEventArgs e)
		{
			this.OnProgressChanged(e);
		}

		/// <summary>
		/// 使用任务参数设置异步操作的进度信息。
		/// </summary>
		/// <param name="progressPercentage">进度比例，最大为 100。</param>
		public void SetProgress(int progressPercentage)
		{
			this.SetProgress(progressPercentage, this.operationArgument);
		}

		/// <summary>
		/// 设置异步操作的进度信息；如果处理程序请求取消，则取消任务。
		/// </summary>
		/// <param name="progressPercentage">进度比例，最大为 100。</param>
		/// <param name="argument">状态的参数。</param>
		public void SetProgress(int progressPercentage, object argument)
		{
			// Only values above 100 are clamped. For example, 150 becomes 100, while negative
			// values pass through unchanged.
			progressPercentage = Math.Min(progressPercentage, 100);
			TaskProgressChangedEventArgs arg = new TaskProgressChangedEventArgs(progressPercentage, argument);
			this.OnProgressChanged(arg);

			// A handler requests cancellation by setting Cancel on the arguments. The flag is
			// checked only after all handlers have run.
			if (arg.Cancel)
			{
				this.Cancel();
			}
		}

		/// <summary>
		/// 当完成给定的进度时引发 <see cref="ProgressChanged"/> 事件。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="Syromex.AppFramework.Tasks.AsyncProgressChangedEventArgs"/> 类的实例。</param>
		protected virtual void OnProgressChanged(AsyncProgressChangedEventArgs e)
		{
			// The value is recorded before handlers run. The overload that takes event arguments
			// directly bypasses the clamp to 100.
			this.lastProgress = e.ProgressPercentage;

			AsyncProgressChangedEventHandler handler = this.ProgressChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// 调用完成方法和所有已添加的完成回调。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> 类的实例。</param>
		protected virtual void OnCompleted(AsyncTaskCompletedEventArgs e)
		{
			// Exceptions from the primary delegate or any callback are logged and swallowed. If
			// the primary delegate throws, InvokeCallbacks is skipped.
			try
			{
				AsyncCompleted handler = this.completed;
				if (handler != null)
				{
					handler(this, e);
				}

				this.InvokeCallbacks();
			}
			catch (Exception ex)
			{
				Logger.Error(ResourceStrings.Get(1), ex);
			}
		}

		/// <summary>
		/// 当等待任务时引发 <see cref="Waiting"/> 事件。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="System.EventArgs"/> 类的实例。</param>
		protected virtual void OnWaiting(EventArgs e)
		{
			EventHandler handler = this.Waiting;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// 在添加完成方法后调用。
		/// </summary>
		/// <param name="method">添加的完成方法。</param>
		protected virtual void OnCompletedAdded(AsyncCompleted method)
		{
		}

		/// <summary>
		/// 以指定的结果完成任务。
		/// </summary>
		/// <param name="succeeded">如果任务成功，则为 true。</param>
		public void SetResult(bool succeeded)
		{
			this.Complete(succeeded);
		}

		/// <summary>
		/// 以指定的错误完成任务。
		/// </summary>
		/// <param name="error">导致任务失败的异常。</param>
		public void SetException(Exception error)
		{
			this.Complete(false, error);
		}

		/// <summary>
		/// 使用指定的结果数据完成任务。
		/// </summary>
		/// <param name="args">包含状态、错误、进度和错误信息的结果数据。</param>
		public void Complete(AsyncTaskCompletedEventArgs args)
		{
			// Once completed, these arguments are ignored and the existing state, error and
			// message stay unchanged.
			if (this.isCompleted)
			{
				return;
			}

			// Passing Canceled here also sets isCanceled.
			this.SetState(args.State);
			this.error = args.Error;
			this.progressPercentage = args.ProgressPercentage;
			this.errorMessage = args.ErrorMessage;
			this.Complete();
		}

		/// <summary>
		/// 以指定的结果完成任务。
		/// </summary>
		/// <param name="succeeded">如果任务成功，则为 true。</param>
		protected void Complete(bool succeeded)
		{
			// False only downgrades Succeeded or the default state to Failed. A Canceled task
			// stays Canceled.
			this.IsSucceeded = succeeded;
			this.Complete();
		}

		/// <summary>
		/// 以指定的结果和错误完成任务。
		/// </summary>
		/// <param name="succeeded">如果任务成功，则为 true。</param>
		/// <param name="error">任务的错误；没有错误时为 null。</param>
		protected void Complete(bool succeeded, Exception error)
		{
			this.IsSucceeded = succeeded;

			// A non-null error overwrites any earlier message. A null error clears the error field
			// but keeps the message.
			if (error != null)
			{
				this.SetErrorMessage(error.Message);
			}

			this.error = error;
			this.Complete();
		}

		/// <summary>
		/// 标记任务已完成，首次完成时通知完成方法，并发出等待信号。
		/// </summary>
		/// <param name="e">一个包含事件数据的 <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> 类的实例。</param>
		protected void Finish(AsyncTaskCompletedEventArgs e)
		{
			bool finished;
			// IsFinished is read in the same locked section where isCompleted is set. OnCompleted
			// runs only when IsFinished was false at that moment.
			lock (this.syncRoot)
			{
				finished = this.IsFinished();
				this.isCompleted = true;
			}

			// Handlers run outside syncRoot, so the lock is not held while user code executes.
			if (!finished)
			{
				this.OnCompleted(e);
			}

			lock (this.syncRoot)
			{
				// The handle is signalled only if it exists, and only after the handlers return.
				// Waiters therefore wake once OnCompleted has finished.
				if (this.waitHandle != null)
				{
					this.waitHandle.Set();
				}
			}
		}

		/// <summary>
		/// 以当前状态完成任务。
		/// </summary>
		protected void Complete()
		{
			// The arguments reflect the state field as it stands at this moment.
			this.Finish(this.CreateEventArgs(this.state));
		}

		/// <summary>
		/// 获取任务当前的结果数据。
		/// </summary>
		/// <returns>一个 <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> 对象。</returns>
		public AsyncTaskCompletedEventArgs GetEventArgs()
		{
			return this.CreateEventArgs(this.GetCurrentState());
		}

		/// <summary>
		/// 获取任务的结果数据。
		/// </summary>
		/// <param name="succeeded">任务未取消时，如果为 true，则状态视为成功。</param>
		/// <returns>一个 <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> 对象。</returns>
		public AsyncTaskCompletedEventArgs GetEventArgs(bool succeeded)
		{
			AsyncTaskState value;
			// Cancellation takes precedence over succeeded. Passing false falls back to
			// GetCurrentState.
			if (this.isCanceled)
			{
				value = AsyncTaskState.Canceled;
			}
			else if (succeeded)
			{
				value = AsyncTaskState.Succeeded;
			}
			else
			{
				value = this.GetCurrentState();
			}

			return this.CreateEventArgs(value);
		}

		/// <summary>
		/// 使用指定的状态创建任务的结果数据。
		/// </summary>
		/// <param name="value">任务的状态。</param>
		/// <returns>一个 <see cref="Syromex.AppFramework.Tasks.AsyncTaskCompletedEventArgs"/> 对象。</returns>
		public AsyncTaskCompletedEventArgs CreateEventArgs(AsyncTaskState value)
		{
			// If GetResult throws, the exception becomes the task's error and message, and the
			// arguments are built with a null result.
			object result = null;
			try
			{
				result = this.GetResult();
			}
			catch (Exception ex)
			{
				Logger.Error(ResourceStrings.Get(36), ex);
				this.errorMessage = ex.Message;
				this.error = ex;
			}

			return new TaskCompletedEventArgs(this, this.operationArgument, result, value, this.progressPercentage, this.errorMessage, this.error);
		}

		/// <summary>
		/// 添加带参数的完成回调；如果任务已经完成，则异步调用该回调。
		/// </summary>
		/// <param name="method">完成回调。</param>
		/// <param name="argument">回调的参数。</param>
		public void AddCompleted(AsyncCompleted method, object argument)
		{
			if (method == null)
			{
				return;
			}

			lock (this.syncRoot)
			{
				// A duplicate delegate is ignored and keeps its original argument.
				if (!this.states.ContainsKey(method))
				{
					this.states.Add(method, argument);
				}
			}

			// A callback added after completion is invoked asynchronously with its own argument.
			// It does not wait for InvokeCallbacks.
			if (this.isCompleted)
			{
				method.BeginInvoke(this, new TaskCompletedEventArgs(this, argument, this.GetResult(), this.GetCurrentState(), this.progressPercentage, this.errorMessage, this.error), null, null);
			}

			this.OnCompletedAdded(method);
		}

		/// <summary>
		/// 移除完成回调。
		/// </summary>
		/// <param name="method">完成回调。</param>
		public void RemoveCompleted(AsyncCompleted method)
		{
			if (method != null)
			{
				lock (this.syncRoot)
				{
					this.states.Remove(method);
				}
			}
		}

		/// <summary>
		/// 依次调用所有已添加的完成回调。
		/// </summary>
		public void InvokeCallbacks()
		{
			Dictionary<AsyncCompleted, object> callbacks;
			lock (this.syncRoot)
			{
				// The callbacks are copied under the lock and run outside it, so a callback may
				// add or remove entries without breaking the iteration. They run in sequence on
				// the calling thread, and an exception stops the remaining ones.
				callbacks = new Dictionary<AsyncCompleted, object>(this.states);
			}

			foreach (KeyValuePair<AsyncCompleted, object> pair in callbacks)
			{
				if (pair.Key != null)
				{
					// Each callback gets fresh arguments carrying the argument it was registered
					// with.
					pair.Key(this, new TaskCompletedEventArgs(this, pair.Value, this.GetResult(), this.GetCurrentState(), this.progressPercentage, this.errorMessage, this.error));
				}
			}
		}

		#region IAsyncTask 成员

		AsyncTaskState IAsyncTask.State
		{
			get { return this.state; }
		}

		/// <summary>
		/// Changing state here does not raise StateChanged. Setting any state other than Canceled
		/// leaves an earlier isCanceled flag in place.
		/// </summary>
		public void SetState(AsyncTaskState value)
		{
			this.state = value;

			if (value == AsyncTaskState.Canceled)
			{
				this.isCanceled = true;
			}
		}

		/// <summary>
		/// 获取或设置任务是否成功。
		/// </summary>
		public bool IsSucceeded
		{
			get { return this.state == AsyncTaskState.Succeeded; }
			protected set
			{
				if (value)
				{
					this.state = AsyncTaskState.Succeeded;
				}
				else if (this.state == AsyncTaskState.Succeeded || this.state == default(AsyncTaskState))
				{
					this.state = AsyncTaskState.Failed;
				}
			}
		}

		/// <summary>
		/// This is true only after completion with the Succeeded state.
		/// </summary>
		bool IAsyncTask.IsCompletedSuccessfully
		{
			get { return this.isCompleted && this.state == AsyncTaskState.Succeeded; }
		}

		/// <summary>
		/// 获取最近一次报告的进度。
		/// </summary>
		public int LastProgress
		{
			get { return this.lastProgress; }
		}

		bool IAsyncTask.IsCanceled
		{
			get { return this.isCanceled; }
		}

		object IAsyncTask.Tag
		{
			// Tag exposes the last reported progress, boxed as an int.
			get { return this.LastProgress; }
		}

		string IAsyncTask.ErrorMessage
		{
			// A null message is exposed as an empty string.
			get { return this.errorMessage ?? string.Empty; }
		}

		public void SetErrorMessage(String value)
		{
			this.errorMessage = value;
		}

		int IAsyncTask.ProgressPercentage
		{
			get { return this.progressPercentage; }
		}

		public void SetProgressPercentage(int value)
		{
			this.progressPercentage = value;
		}

		Exception IAsyncTask.Error
		{
			get { return this.error; }
		}

		protected void SetError(Exception value)
		{
			this.error = value;

			// An existing message is kept. The error's message is used only to fill an empty one.
			if (value != null && String.IsNullOrEmpty(this.errorMessage))
			{
				this.errorMessage = value.Message;
			}
		}

		/// <summary>
		/// This value decides how Cancel completes the task.
		/// </summary>
		AsyncTaskBehavior IAsyncTask.Behavior
		{
			get { return this.behavior; }
		}

		protected void SetBehavior(AsyncTaskBehavior value)
		{
			this.behavior = value;
		}

		/// <summary>
		/// 在报告进度时发生。
		/// </summary>
		public event AsyncProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// 在任务完成时发生；如果任务已经完成，新添加的处理程序会被异步调用。
		/// </summary>
		public event AsyncCompleted Completed
		{
			add
			{
				// The handler is combined into completed under the lock. If the task has already
				// completed, the new handler is invoked asynchronously with the current arguments.
				lock (this.syncRoot)
				{
					this.completed = (AsyncCompleted)Delegate.Combine(this.completed, value);

					if (this.isCompleted && value != null)
					{
						value.BeginInvoke(this, this.GetEventArgs(), null, null);
					}
				}

				this.OnCompletedAdded(value);
			}
			remove
			{
				// Delegate.Remove removes the last occurrence of value from the invocation list.
				this.completed = (AsyncCompleted)Delegate.Remove(this.completed, value);
			}
		}

		/// <summary>
		/// 在取消任务时发生。
		/// </summary>
		public event EventHandler Canceling;

		/// <summary>
		/// 在开始等待任务时发生。
		/// </summary>
		public event EventHandler Waiting;

		/// <summary>
		/// 在任务状态改变时发生。
		/// </summary>
		public event EventHandler StateChanged;

		#endregion
	}
}
