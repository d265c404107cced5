/*
 * Exposes one process-wide list of download tasks through a remotable facade that forwards
 * everything to a single static implementation object. The implementation owns a parallel
 * scheduler, created with a value of 2, and a task collection that it loads from an XML store when
 * it is built. Adding a task to the collection hands it to the scheduler and reports it through
 * TaskAdded; removing a task does the reverse through TaskRemoved. Each add or remove also
 * rewrites the whole XML file, except for adds made while loading. Loading and saving both run
 * under the collection's SyncRoot lock, and their exceptions are logged, not thrown.
 */
using System;
using System.IO;
using System.Xml;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;
namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Holds no state of its own: every member reads or writes the shared
    /// DownloadServicesImp.instance, so all facade objects see the same tasks, limit and event
    /// subscribers.
    /// </summary>
    public class DownloadServices : MarshalByRefLifetimeObject, IDownloadServices, IDownloadEvents, IDisposable, IComObjectAlive
    {
        internal static DownloadServicesImp Instance
        {
            get
            {
                return DownloadServicesImp.instance;
            }
        }
        #region IDownloadServices 成员
        public IDownloadTaskCollection Tasks
        {
            get { return Instance.Tasks; }
        }

        public int MaxParallelTaskCount
        {
            get
            {
                return Instance.Scheduler.MaxParallelTaskCount;
            }
            set
            {
                
                // The value goes to the scheduler unchanged; no range check is made here.
                Instance.Scheduler.MaxParallelTaskCount = value;
            }
        }
        /// <summary>
        /// Handlers are stored on the shared implementation, not on this object, so they stay
        /// attached when this facade goes away.
        /// </summary>
        public event DownloadTaskEventHandler TaskAdded
        {
            add { Instance.TaskAdded += value; }
            remove { Instance.TaskAdded -= value; }
        }

        public event DownloadTaskEventHandler TaskRemoved
        {
            add { Instance.TaskRemoved += value; }
            remove { Instance.TaskRemoved -= value; }
        }
        #endregion
    }

    internal class DownloadEvents
    {
        protected void OnTaskAdded(object sender, IDownloadTaskEventArgs e)
        {
            Loger.WriteLine("DownloadEvents.OnTaskAdded", LogLevel.Trace);
            // The event field is replaced by whatever DelegateHelper.Call returns, so the handler
            // list after raising depends on that helper.
            TaskAdded = (DownloadTaskEventHandler)DelegateHelper.Call(TaskAdded, sender, e);
        }
        protected virtual void OnTaskRemoved(object sender, IDownloadTaskEventArgs e)
        {
            Loger.WriteLine("DownloadEvents.OnTaskRemoved", LogLevel.Trace);
            TaskRemoved = (DownloadTaskEventHandler)DelegateHelper.Call(TaskRemoved, sender, e);
        }
        public event DownloadTaskEventHandler TaskAdded;
        public event DownloadTaskEventHandler TaskRemoved; 
    }

    internal class DownloadServicesImp : DownloadEvents
    {
        /// <summary>
        /// Built when the type is initialized; the constructor reads the task file, so the first
        /// access does disk I/O. Tasks loaded there are reported before any caller could subscribe
        /// to TaskAdded.
        /// </summary>
        internal static readonly DownloadServicesImp instance = new DownloadServicesImp();
        private DownloadTaskCollection tasks;
        private AsyncTaskParallelScheduler scheduler;

        public DownloadServicesImp()
        {
            // The scheduler must exist before Load runs, because each loaded task passes through
            // OnAdding, which adds it to the scheduler.
            this.scheduler = new AsyncTaskParallelScheduler(2);
            this.tasks = new DownloadTaskCollection(this);
            this.tasks.Load();
        }
        public void OnAdding(IDownloadTask item)
        {
            // The cast throws InvalidCastException for any item that is not an AsyncTask, and in
            // that case TaskAdded is not raised.
            this.scheduler.Add((AsyncTask)item);
            this.OnTaskAdded(this, new DownloadTaskEventArgs(item));
        }

        public void OnRemoving(IDownloadTask item)
        {
            this.scheduler.Remove((AsyncTask)item);
            this.OnTaskRemoved(this, new DownloadTaskEventArgs(item));
        }

        public DownloadTaskCollection Tasks
        {
            get { return this.tasks; }
        }

        public AsyncTaskParallelScheduler Scheduler
        {
            get { return this.scheduler; }
        }
    }

    /// <summary>
    /// Ties list changes to scheduling, events and persistence: every add or remove goes through
    /// the OnAdding/OnAdded or OnRemoving/OnRemoved overrides below.
    /// </summary>
    internal class DownloadTaskCollection : CustomCollection<DownloadTask, IDownloadTask>, IDownloadTaskCollection
    {
        private DownloadServicesImp owner;
        private bool loading;

        // Methods
        public DownloadTaskCollection(DownloadServicesImp owner)
        {
            this.owner = owner;
        }

        // Properties
        public IDownloadTask this[int index]
        {
            get
            {
                return this.list[index];
            }
        }

        void IDownloadTaskCollection.Remove(IDownloadTask item)
        {
            this.Remove(item);
        }
        public override void OnAdding(DownloadTask item)
        {
            base.OnAdding(item);
            ((DownloadTask)item).owner = this.owner;
            // The task's owner back-reference is set just above, before the owner schedules the
            // task and raises TaskAdded.
            owner.OnAdding(item);
        }

        public override void OnRemoving(DownloadTask item)
        {
            base.OnRemoving(item);
            owner.OnRemoving(item);
        }
        private const string TaskNodeName = "Task";

        public override void OnAdded(DownloadTask item)
        {
            base.OnAdded(item);
            // The whole list is rewritten on every add or remove. While loading, the file is
            // left as it is.
            if (!this.loading)
            {
                this.Save();
            }
        }
        public override void OnRemoved(DownloadTask item)
        {
            base.OnRemoved(item);
            // Always saves, because the loading flag only guards adds.
            this.Save();
        }

        public IDownloadTask Add(string folder, string name, string fileName, string sourceUrl, string pageUrl, long fileSize, DownloadTaskType taskType, object userState)
        {
            // A null or empty folder is replaced before the lookup, so passing "" finds a task
            // stored under the configured download folder.
            if (string.IsNullOrEmpty(folder))
            {
                folder = Config.DownloadFolder;
            }
            // The triple of folder, file name and source URL acts as the key: a repeat call
            // returns the existing task, and restarts it only if its state is End.
            DownloadTask task = this.Find(folder, fileName, sourceUrl);
            if (task == null)
            {
                task = new DownloadTask(folder, name, fileName, userState as string, sourceUrl, pageUrl, fileSize, taskType, userState);
                this.Add(task);
            }
            else if (task.State == AsyncTaskState.End)
            {
                task.Restart();
            }
            return task;
        }
        public DownloadTask Find(string folder, string fileName, string sourceUrl)
        {
            foreach (DownloadTask task in this)
            {
                // String == is ordinal and case-sensitive, so paths or URLs that differ only in
                // case count as separate tasks.
                if (task.Folder == folder && task.InputFileName == fileName && task.SourceUrl == sourceUrl)
                {
                    return task;
                }
            }
            return null;
        }
        /// <summary>
        /// Linear scan that returns the first task with a matching Id, or null if none matches.
        /// </summary>
        public IDownloadTask Find(int id)
        {
            foreach (DownloadTask task in this)
            {
                if (task.Id == id)
                {
                    return task;
                }
            }
            return null;
        }

        public void StopAll()
        {
            foreach (DownloadTask task in this)
            {
                task.Cancel();
            }
        }
        // Persisting
        public bool Save()
        {
            return this.SaveToXml();
        }

        public void Load()
        {
            this.LoadFromXml();
        }
        private void LoadFromXml()
        {
            lock (this.SyncRoot)
            {
                try
                {
                    string path = Config.DownloadTaskStorePath;
                    // A missing file leaves the collection empty and does not log an error.
                    if (File.Exists(path))
                    {
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null; //Prevent XXE
                        document.Load(path);
                        XmlElement node = document.DocumentElement;
                        if (node != null)
                        {
                            XmlProductStore store = new XmlProductStore(node);
                            // While this flag is set, OnAdded skips Save, so the file is not
                            // rewritten once per loaded task. The finally block clears the flag
                            // even when a node fails to load.
                            this.loading = true;
                            try
                            {
                                this.LoadFromXml(store);
                            }
                            finally
                            {
                                this.loading = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Tasks added before the failure stay in the collection and in the scheduler.
                    Loger.Write("Load download task file error: ", ex);
                }
            }
        }
        private void LoadFromXml(IProductionStoreNode store)
        {
            foreach (IProductionStoreNode node in store.Childrens)
            {
                // Child names are matched against "Task" ignoring case under the current culture;
                // any other child is skipped.
                if (string.Equals(node.Name, TaskNodeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    DownloadTask task = new DownloadTask(node);
                    this.Add(task);
                }
            }
        }

        private bool SaveToXml()
        {
            lock (this.SyncRoot)
            {
                bool flag = false;
                try
                {
                    string path = Config.DownloadTaskStorePath;
                    FileInfo info = new FileInfo(path);
                    // Creates a missing parent directory so the first save can succeed.
                    if (!info.Directory.Exists)
                    {
                        info.Directory.Create();
                    }
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null; //Prevent XXE
                    XmlElement xmlNode = document.CreateElement("Tasks");
                    document.AppendChild(xmlNode);
                    XmlProductStore store = new XmlProductStore(xmlNode);
                    // The document is written only when every task got a child node; otherwise the
                    // old file is left as it is and false is returned.
                    flag = this.SaveToXml(store);
                    if (flag)
                    {
                        document.Save(path);
                        flag = true;
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write("Save download task file Error: ", ex);
                    flag = false;
                }
                return flag;
            }
        }
        private bool SaveToXml(IProductionStoreNode store)
        {
            bool success = true;
            foreach(DownloadTask task in this)
            {
                // Writes one Task element per task in enumeration order. A null child marks the
                // save as failed, but the loop goes on so the other tasks are still written into
                // the document.
                IProductionStoreNode child = store.CreateChild(TaskNodeName);
                if (child != null)
                {
                    task.Save(child);
                }
                else
                {
                    success = false;
                }
            }
            return success;
        }
    }
}
