#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 包含 Completed 事件的数据。
    /// </summary>
    /// <remarks>
    /// CompletedEventArgs 是 .NET Framework 类库中定义的 EventArgs，在设计结构上对其做进一步的扩展。
    /// </remarks>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("8C976AA4-BCDA-47E0-9795-ADB1CEC4DA90")]
    public interface AsyncTaskCompletedEventArgs
    {
        /// <summary>
        /// Task points back to the task that finished, so a handler attached to several tasks can
        /// tell which one completed.
        /// </summary>
        IAsyncTask Task { get; }
        /// <summary>
        /// Status reads Unknown while the task has not completed, as TaskCompletedStatus documents.
        /// </summary>
        TaskCompletedStatus Status { get; }
        /// <summary>
        /// Result is the only member with a setter; every other value here is fixed for whoever
        /// receives the args.
        /// </summary>
        object Result { get; set; }
        /// <summary>
        /// A failure is reported three ways, as the Exception itself, a numeric code and a text, so
        /// clients can read it without handling the Exception object.
        /// </summary>
        Exception Error { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
        object UserState { get; }
    }

    /// <summary>
    /// 包含 AsyncTaskEventHandler 的数据。
    /// </summary>
    [ComVisible(false)]
    public delegate void AsyncTaskCompletedEventHandler(object sender, AsyncTaskCompletedEventArgs e);

    /// <summary>
    /// 异步执行完成事件的委托。
    /// </summary>
    /// <param name="sender">发送者。</param>
    /// <param name="e">事件的数据。</param>
    public delegate void AsyncExecuteCompletedEventHandler(object sender, AsyncExecuteCompletedEventArgs e);

    /// <summary>
    /// 可取消的进度改变事件的委托。
    /// </summary>
    /// <param name="sender">发送者。</param>
    /// <param name="e">事件的数据。</param>
    public delegate void CancelableProgressChangedEventHandler(object sender, CancelableProgressChangedEventArgs e);

    /// <summary>
    /// 执行程序时的等待方式。
    /// </summary>
    [ComVisible(true)]
    public enum ExecuteWait
    {
        /// <summary>
        /// 不等待。
        /// </summary>
        NoWait,
        /// <summary>
        /// 等待直到程序空闲。
        /// </summary>
        WaitUntilIdle,
        /// <summary>
        /// 等待直到程序结束。
        /// </summary>
        WaitUntilTerminated,
    }

    /// <summary>
    /// 表示执行操作的不同类型的结果。
    /// </summary>
    [ComVisible(true)]
    public enum TaskCompletedStatus
    {
        /// <summary>
        /// 任务没有完成。
        /// </summary>
        Unknown,
        /// <summary>
        /// 任务成功。
        /// </summary>
        Success,
        /// <summary>
        /// 任务失败。
        /// </summary>
        Failed,
        /// <summary>
        /// 任务超时失败。
        /// </summary>
        Timeout,
        /// <summary>
        /// 任务取消。
        /// </summary>
        Cancelled,
    }

    /// <summary>
    /// 提供一种机制，用来使对象发起事件。
    /// </summary>
    [Guid("FD7329C8-492A-4474-A92B-EEDC9E7E216F")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComEventInterface(typeof(IAsyncTaskHandlers), typeof(AsyncTaskEventProvider))]
    [ComVisible(false)]
    public interface IAsyncTaskEvents
    {
        /// <summary>异步时进度改变事件。</summary>
        event IProgressChangedEventHandler ProgressChanged;

        /// <summary>异步工作完成的事件。</summary>
        event AsyncTaskCompletedEventHandler Completed;

        /// <summary>取消调用时发生。</summary>
        event EventHandler Canceling;

        /// <summary>状态改变事件。</summary>
        event EventHandler StateChanged;
    }

    /// <summary>
    /// 提供一种机制，用来使对象发起事件。
    /// </summary>
    [Guid("8E5A4141-E55F-4CFB-B134-4895E0E08E06")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IAsyncTaskHandlers
    {
        /// <summary>
        /// DispIds are what late-bound COM event sinks bind to, so each number must stay with its
        /// method. Canceling is 4 even though IAsyncTaskEvents declares it before StateChanged.
        /// </summary>
        [DispId(1)]
        void ProgressChanged(object sender, IProgressChangedEventArgs e);

        /// <summary>
        /// Each method mirrors an event of the same name in IAsyncTaskEvents, which names this
        /// interface as its COM source through ComEventInterface.
        /// </summary>
        [DispId(2)]
        void Completed(object sender, AsyncTaskCompletedEventArgs e);

        /// <summary>
        /// This is a dual interface, so early-bound clients rely on vtable order. The declaration
        /// order of these methods is fixed as well as their DispIds.
        /// </summary>
        [DispId(3)]
        void StateChanged(object sender, EventArgs e);

        [DispId(4)]
        void Canceling(object sender, EventArgs e);
    }

    /// <summary>
    /// 执行异步调用的过程。
    /// </summary>
    [Guid("4E3A6D91-641A-4356-8EAA-F8013060D8C7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IAsyncTask : IAsyncResult, IAsyncTaskEvents
    {
        /// <summary>
        /// 指示该任务的当前状态。
        /// </summary>
        AsyncTaskState State { get; }

        /// <summary>
        /// 指示该任务是否已成功执行。
        /// 回调前该任务的完成状态为完成，有异常发生，或者没有取消任务。
        /// </summary>
        bool IsSuccessCompleted { get; }

        /// <summary>
        /// 获取一个值，该值指示当前异步任务是否取消。
        /// </summary>
        bool IsCancelled { get; }

        /// <summary>
        /// 获取当前调用的结果。
        /// </summary>
        object Result { get; }

        /// <summary>
        /// 获取错误代码。
        /// </summary>
        int ErrorCode { get; }

        /// <summary>
        /// 获取错误描述。
        /// </summary>
        string ErrorText { get; }

        /// <summary>
        /// 获取错误内容。
        /// </summary>
        Exception Error { get; }

        #region Other

        /// <summary>
        /// 取消计算
        /// </summary>
        void Cancel();

        /// <summary>
        /// 等待任务执行完成。
        /// </summary>
        /// <returns>如果任务执行完成返回 true，任务没有执行完，返回 false。</returns>
        bool WaitDone();

        /// <summary>
        /// 等待任务执行完成。
        /// </summary>
        /// <param name="millisecondsTimeout">等待的时间长度（毫秒）。</param>
        /// <returns>如果任务执行完成返回 true，任务没有执行完，返回 false。</returns>
        bool WaitDone(int millisecondsTimeout);

        /// <summary>
        /// 获取完成的状态。
        /// </summary>
        TaskCompletedStatus CompletedStatus { get; }

        /// <summary>
        /// 获取完成事件的参数。
        /// </summary>
        /// <returns></returns>
        AsyncTaskCompletedEventArgs GetCompletedEventArgs();

        #endregion Other
    }

    /// <summary>
    /// 通知当前执行任务状态的更改。
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    [Guid("EC9FDB86-97CB-4D16-9267-D30AD92C2586")]
    public interface IProgressChangedEventArgs
    {
        /// <summary>
        /// 异步任务的进度完成百分比。
        /// </summary>
        int ProgressPercentage { get; }

        /// <summary>
        /// 用户提供的对象。
        /// </summary>
        object UserState { get; }

        /// <summary>
        /// 任务是否取消。
        /// </summary>
        bool Cancel { get; }
    }

    /// <summary>
    /// 通知当前执行任务状态的更改的事件的委托。
    /// </summary>
    [ComVisible(false)]
    public delegate void IProgressChangedEventHandler(object sender, IProgressChangedEventArgs e);

    /// <summary>
    /// 执行异步调用的过程。
    /// </summary>
    [ComVisible(true)]
    [Guid("6593D3F5-D715-412B-9D50-6D7D79487B9D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICancelEventArgs
    {
        /// <summary>
        /// Unlike IProgressChangedEventArgs.Cancel, this has a setter, so a handler receiving these
        /// args can write the flag, not only read it.
        /// </summary>
        bool Cancel { get; set; }
    }

    /// <summary>
    /// 取消事件的方法。
    /// </summary>
    /// <param name="sender">发送者。</param>
    /// <param name="e">事件的数据。</param>
    public delegate void ICancelEventHandler(object sender, ICancelEventArgs e);

    /// <summary>
    /// 下载文件的异步任务接口。
    /// </summary>
    [Guid("52DE8F23-BF3D-416A-BD8E-44CA263325FD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IDownloadFileTask : IAsyncTask
    {
        /// <summary>
        /// 获取下载的源文件的 URL。
        /// </summary>
        string SourceUrl { get; }

        /// <summary>
        /// 获取下载到目标计算机后文件的名字。
        /// </summary>
        string DestFileName { get; }

        /// <summary>
        /// 获取下载文件的总大小（单位为：字节）。
        /// </summary>
        long TotalLength { get; }

        /// <summary>
        /// 下载已经完成的大小（单位为：字节）。
        /// </summary>
        long DownloadedLength { get; }

        /// <summary>
        /// 获取下载速度。
        /// </summary>
        int Speed { get; }

        /// <summary>
        /// 下载开始的时间。
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// 已经经过的下载时间。
        /// </summary>
        TimeSpan ElapsedTime { get; }

        /// <summary>
        /// 剩余时间。
        /// </summary>
        TimeSpan RemainingTime { get; }
    }

    /// <summary>
    /// 用于下载文件观察和存在时的操作，此时文件已经存在，但文件并没有下载完成或没有进行下载。
    /// </summary>
    public enum DownloadFileExistBehavior
    {
        /// <summary>
        /// 跳过，文件已经存在且不进行校验，不进行下载，直接返回成功。
        /// </summary>
        ExistSkip,
        /// <summary>
        /// 比较时间和大小，如果匹配则跳过下载，文件已经存在且文件的大小和添加时的文件获取到的大小一致，并且时间也匹配，则不需要下载文件，直接返回成功。
        /// </summary>
        TimeSizeMatchSkip,
        /// <summary>
        /// 取消以前的下载，重新下载，无论文件是否存在，总是重新下载。
        /// </summary>
        Replace,
        /// <summary>
        /// 重命名保存，文件的名字会进行重命名，改变下载目的位置。
        /// </summary>
        Rename,
    }

    /// <summary>
    /// 执行多异步对象的异步调用的过程接口。
    /// </summary>
    public interface IMultiAsyncTask
    {
        /// <summary>
        /// Only the member tasks are exposed; state, results and errors are read from each
        /// IAsyncTask in the array.
        /// </summary>
        IAsyncTask[] Tasks { get; }
    }
}
