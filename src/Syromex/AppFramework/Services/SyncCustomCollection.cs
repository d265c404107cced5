/*
 * An abstract base for collections whose contents are loaded asynchronously from a server. It
 * tracks a load state, a success counter and the language of the last load. Load avoids duplicate
 * work: it returns a finished task when the data is already loaded and still valid, and a waiting
 * task when a load is already running. Otherwise it clears the collection (when autoClear is set),
 * marks it Loading and calls the subclass's DoLoad. Subclasses must route completion through
 * BaseOnLoad to reach Loaded or Error; OnCompleted only drops the task reference.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// 主动增加、删除，从服务器定时同步的自定义集合类。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="I"></typeparam>
    internal abstract class SyncCustomCollection<T, I> : CustomCollection<T, I>, ISyncService where T : I
    {
        protected SyncLoadState syncState;
        /// <summary>
        /// Incremented once per successful load in BaseOnLoad, so readers can detect that the
        /// contents have been refreshed.
        /// </summary>
        protected int syncVersion;
        /// <summary>
        /// When true, a Loaded collection is still reloaded if the current language differs from
        /// the one recorded at the last load.
        /// </summary>
        protected bool languageSensitive;
        private IAsyncTask loadTask;
        private string loadlanguage;
        private object syncLoadLock = new object();
        protected bool autoClear = true;

        #region ISyncService

        /// <summary>
        /// Makes the next default-kind Load fetch again; a load that is already running is not
        /// cancelled.
        /// </summary>
        public void ResetLoad()
        {
            syncState = SyncLoadState.None;
        }

        /// <summary>
        /// 从服务器上加载。
        /// </summary>
        /// <param name="loadkind"></param>
        /// <returns></returns>
        public IAsyncTask Load(SyncLoadKind loadkind, object userState)
        {
            lock (syncLoadLock)
            {
                SyncLoadState state = this.syncState;
                IAsyncTask localTask = loadTask;
                string localLanguage = ProductionManager.CurrentLanguage;
                // Only the zero-valued load kind may reuse loaded data; any other kind reloads
                // unless a load is already running.
                if (loadkind == 0 && state == SyncLoadState.Loaded)
                {
                    // 在Loaded情况下，不用重复加载
                    if (!languageSensitive || localLanguage == this.loadlanguage)
                    {
                        // 非依赖语言，或依赖语言但语言的确没有变化
                        DummyAsyncTask okTask = new DummyAsyncTask(true, userState);
                        okTask.Start();
                        return okTask;
                    }
                }
                // A new caller gets its own task, which completes with the result of the running
                // load instead of starting another one.
                if (state == SyncLoadState.Loading && localTask != null)
                {
                    // 在Loading情况下，不用重复加载，等待正在进行的加载任务完成。
                    AsyncTask waitingTask = new AsyncTask(DoLoading, localTask, null,userState);
                    waitingTask.Start();
                    return waitingTask;
                }
                // 其他情况
                loadlanguage = ProductionManager.CurrentLanguage;
                if (autoClear)
                {
                    Clear();//服务器取数据之前先清空本地数据，重新获取
                }
                // Set before DoLoad, so that a load that ends at once leaves its own state.
                this.syncState = SyncLoadState.Loading;
                IAsyncTask loadingTask = DoLoad(loadkind, userState);
                loadingTask.Completed += OnCompleted;
                loadTask = loadingTask;
                return loadingTask;
            }
        }

        /// <summary>
        /// Blocks on the in-flight task passed in as userState and returns its WaitDone result.
        /// </summary>
        private bool DoLoading(AsyncTask task,object userState)
        {
            IAsyncTask local = (IAsyncTask)userState;
            return local.WaitDone();
        }

        protected abstract IAsyncTask DoLoad(SyncLoadKind loadkind, object userState);

        /// <summary>
        /// Only releases the task reference; the state change comes from BaseOnLoad.
        /// </summary>
        private void OnCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            this.loadTask = null;
        }


        /// <summary>
        /// 基本的OnLoad方法.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">请求得到的信息.Success、Error、Canceled三种状态</param>
        protected void BaseOnLoad(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Both Error and Canceled completions leave the state as Error, and syncVersion does
            // not change.
            if (e.Status == TaskCompletedStatus.Success)
            {
                this.syncState = SyncLoadState.Loaded;
                this.syncVersion++;
            }
            else
            {
                this.syncState = SyncLoadState.Error;
            }
        }

        /// <summary>
        /// 获取集合的Sync状态。
        /// </summary>
        public SyncLoadState SyncState { get { return syncState; } }

        /// <summary>
        /// 获取集合的同步版本号。
        /// </summary>
        public int SyncVersion { get { return syncVersion; } }

        #endregion ISyncService

    }
}
