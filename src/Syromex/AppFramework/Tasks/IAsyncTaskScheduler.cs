namespace Syromex.AppFramework.Tasks
{
    /// <summary>
    /// 表示实现异步任务调度的对象。
    /// </summary>
    public interface IAsyncTaskScheduler
    {
        /// <summary>
        /// 开始调度。
        /// </summary>
        /// <param name="task">异步任务。</param>
        /// <returns>如果开始调度则返回 true，如果没有开始返回 false 。</returns>
        bool StartSchedule(AsyncTask task);

        /// <summary>
        /// 当前任务已经完成。
        /// </summary>
        /// <param name="task">异步任务。</param>
        void OnTaskCompleted(AsyncTask task);
    }
}
