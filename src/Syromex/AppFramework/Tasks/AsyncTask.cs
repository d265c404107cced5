#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 指示异步执行过程的状态。
    /// </summary>
    [ComVisible(true)]
    public enum AsyncTaskState : int
    {
        /// <summary>
        /// 没有状态。
        /// </summary>
        None,
        /// <summary>
        /// 等待执行过程。
        /// </summary>
        Waiting,
        /// <summary>
        /// 正在执行过程。
        /// </summary>
        Working,
        /// <summary>
        /// 执行过程完成。
        /// </summary>
        Completed,
        /// <summary>
        /// 已经完成，并处理完成后的回调。
        /// </summary>
        End,
    }

    /// <summary>
    /// 表示异步工作的回调方法。
    /// </summary>
    /// <param name="sender">发起方的对象。</param>
    /// <param name="userState">用户自定义的状态对象。</param>
    /// <returns>如果返回 true 表示异步任务已经执行成功，如果返回 false 表示异步任务没有执行。</returns>
    public delegate bool AsyncTaskWorkCallback(AsyncTask sender, object userState);
}
