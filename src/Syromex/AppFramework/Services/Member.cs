/*
 * Represents the signed-in member. It starts account operations as asynchronous tasks on
 * WasRequestTask.Scheduler, applies server results to its inherited profile fields, and keeps the
 * license collections of the member and of every production in step with login state. Each public
 * operation builds a task, attaches a private completion handler and returns the task so the
 * caller can observe it too. The completion handlers update syncState, reload or clear licenses,
 * and raise StatusChanged or InfoChanged. The license collection receives this instance at
 * construction and reports changes back through FireLicenseChanged.
 */
using System;
using System.Xml;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.AppFramework.Services
{
    internal class Member
        : MemberInfo, IMember
    {        
        /// <summary>
        /// Records whether profile data has loaded, has failed, or has not loaded yet; Load uses it
        /// to skip redundant requests.
        /// </summary>
        private SyncLoadState syncState;
        /// <summary>
        /// Incremented on each successful server load, so 0 becomes 1 after the first one.
        /// </summary>
        private int syncVersion;
        private InAppPurchaseLicenseCollection licenses;
        /// <summary>
        /// Holds the epoch value of the last license refresh; it starts at 0, so the first
        /// RefreshLicenses call reloads.
        /// </summary>
        private long nTickRefresh;

        public Member()
        {            
            licenses = new InAppPurchaseLicenseCollection(this);            
        }

        public event AsyncTaskCompletedEventHandler StatusChanged;

        public event EventHandler InfoChanged;

        public event EventHandler LicenseChanged;

        public SyncLoadState SyncState { get { return syncState; } }
        public int SyncVersion { get { return syncVersion; } }

        public IAsyncTask Login(string userName, string password, object userState)
        {
            // OnLogin runs after the task completes, whatever its status, and resets the licenses
            // before reporting.
            var task = new LoginTask(this, userName, password, userState);
            task.Completed += OnLogin;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask Register(string userName, string password, string nickName, string email, object userState)
        {
            var task = new RegisterTask(this, userName, password, nickName, email, userState);
            task.Completed += OnLogin;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask Login(int pid, string email, string regcode, object userState)
        {
            var task = new RegCodeLoginTask(this, pid, email, regcode, userState);
            task.Completed += OnLogin;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask Login(string loginresult, object userState)
        {
            var task = new ThirdPartyLoginResultTask(this, loginresult, userState);
            task.Completed += OnLogin;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        /// <summary>
        /// Unlike the other login methods, this one does not schedule its task; the caller must run
        /// it. OnLogin is attached only when nobody is logged on yet, so an already logged-on
        /// member keeps its licenses.
        /// </summary>
        public AsyncTask GetLoginTask(JObject loginInfo, DateTime lastModifiedTime, object userState)
        {
            var task = new PurchaseLoginResultTask(this, loginInfo, lastModifiedTime, userState);
            if (!HasLogon)
            {
                task.Completed += OnLogin;
            }

            return task;
        }

        public IAsyncTask AutoLogon(object userState)
        {
            var task = new AutoLoginTask(this, userState);
            task.Completed += OnAutoLogin;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        private static readonly AsyncTaskParallelScheduler DefaultAvatarScheduler = new AsyncTaskParallelScheduler(1);
        
        public IAsyncTask GetTmpMemberId(object userState)
        {
            var task = new RequestMemberIdTask(this, userState);
            task.Completed += OnTmpMemberId;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        private void OnTmpMemberId(object sender, AsyncTaskCompletedEventArgs e)
        {
        }

        public IAsyncTask Logout(object userState)
        {
            var task = new LogoutTask(this, userState);
            task.Completed += OnLogout;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask Load(SyncLoadKind loadkind, object userState)
        {
            // A plain Load returns a DummyAsyncTask constructed with true once data is loaded;
            // Refresh or any other kind goes to the server.
            if (loadkind == SyncLoadKind.Load && syncState == SyncLoadState.Loaded)
                return new DummyAsyncTask(true, userState);

            AsyncTask task = GetLoadTask(userState);
            WasRequestTask.Scheduler.Add(task);

            return task;
        }

        /// <summary>
        /// Builds the load task without scheduling it, so other code can queue it; OnLoad still
        /// runs on completion.
        /// </summary>
        internal AsyncTask GetLoadTask(object userState)
        {
            var task = new MemberInfoLoadTask(this, userState);
            task.Completed += OnLoad;

            return task;
        }

        private void OnLoad(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Any status other than Success marks the state as Error and leaves the profile fields
            // unchanged.
            if (e.Status != TaskCompletedStatus.Success)
            {
                syncState = SyncLoadState.Error;
                return;
            }

            // The task result must be a JObject. Fields are copied first, then persisted, and only
            // after that is the state marked Loaded and the version incremented.
            Load((JObject)e.Task.Result);
            Save();

            syncState = SyncLoadState.Loaded;
            syncVersion++;
        }

        protected override void Load(XmlElement node)
        {
            base.Load(node);
            // Data restored from XML counts as loaded, so a later plain Load call does not go to
            // the server.
            syncState = SyncLoadState.Loaded;

        }

        public string DataCollectionID
        {
            get
            {
                // Prefers the real member id, then the temporary one, and otherwise returns an
                // empty string, so the result is never null.
                if (!string.IsNullOrEmpty(memberId))
                    return memberId;
                if (!string.IsNullOrEmpty(tmpMemberID))
                    return tmpMemberID;

                return string.Empty;
            }
        }

        private void OnAutoLogin(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Status is reported first; licenses refresh only after a successful auto-login with a
            // logged-on member and at least one running app.
            OnStatusChanged(this, e);
            if (e.Status == TaskCompletedStatus.Success && HasLogon && ExecutableInfo.runingAppCount > 0)
            {
                RefreshLicenses();
            }
        }

        private void OnLogin(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Licenses are cleared in memory even when login fails; unlike ClearLicenses, this
            // leaves their files on disk.
            ResetLoadLicenses();
            if (e.Status == TaskCompletedStatus.Success && HasLogon)
            {
                licenses.Load(SyncLoadKind.Refresh, null);
            }

            OnStatusChanged(this, e);
        }

        public void RefreshLicenses()
        {
            var tick = DateTimeUtils.ToEpoch(OnlineDateTime.UtcNow);
            // Throttles reloads: with the last refresh at 100, a call at 104 is ignored, while a
            // call at 106 reloads and records 106.
            if (tick - nTickRefresh > 5)
            {
                nTickRefresh = tick;
                licenses.Load(SyncLoadKind.Refresh, null);
            }
        }

        public override void OnLogout()
        {
            // Licenses and their files are cleared before the base logout processing runs.
            ClearLicenses();
            base.OnLogout();
        }

        private void OnLogout(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Runs logout cleanup whatever the task's status, then reports that status.
            OnLogout();
            OnStatusChanged(this, e);
        }

        public IAsyncTask Save(object userState)
        {
            var task = new MemberSaveTask(this, userState);
            task.Completed += OnSave;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        private void OnSave(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                OnInfoChanged(this, EventArgs.Empty);
            }
        }

        public IAsyncTask SetAvatar(IStream stream, string fileName, object userState)
        {
            AsyncTask task = new MemberAvatarSaveTask(this, stream, fileName, userState);
            task.Completed += OnSetAvatar;

            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        public IAsyncTask SetAvatarInfo(IStream stream, string fileName, object userState)
        {
            // Saves the profile fields and uploads the avatar as one combined task. OnSave runs
            // when the combined task completes, and the inner tasks carry no user state.
            var multiTask = new MultiAsyncTask(OnSave, userState);

            IAsyncTask task = new MemberSaveTask(this, null);
            multiTask.Add(task);

            task = new MemberAvatarSaveTask(this, stream, fileName, null);
            multiTask.Add(task);

            WasRequestTask.Scheduler.Add(multiTask);
            return multiTask;
        }

        private void OnSetAvatar(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                OnInfoChanged(this, EventArgs.Empty);
            }
        }

        public IAsyncTask ResetPassword(string oldPassword, string newPassword, object userState)
        {
            AsyncTask task = new MemberChangePasswordTask(this, oldPassword, newPassword, userState);
            WasRequestTask.Scheduler.Add(task);

            return task;
        }

        public IDownloadFileTask GetAvatar(object userState)
        {
            // A known avatar URL is downloaded, skipping the download if the file already exists.
            // A logged-on member without a URL gets a task for the default avatar.png from the app
            // resources folder, and anyone else gets null.
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                var avatarTask = DownloadImageFileTask.Get(avatarUrl, DownloadFileExistBehavior.ExistSkip, userState);
                return avatarTask;
            }
            else if (HasLogon)
            {
                const string AvatarDefaultName = "avatar.png";
                string path = Config.AppResourcesFolder;
                string file = System.IO.Path.Combine(path, AvatarDefaultName);
                var avatarTask = new DownloadFileTask(Config.ImageCachePath, AvatarDefaultName, file, string.Empty, DownloadFileExistBehavior.ExistSkip, userState);

                // Default avatar tasks go to their own scheduler, created with the value 1,
                // instead of WasRequestTask.Scheduler.
                DefaultAvatarScheduler.Add(avatarTask);
                return avatarTask;
            }

            return null;
        }

        private string HttpPathCombine(string host, string path)
        {
            Uri u;
            if (Uri.TryCreate(path, UriKind.Absolute, out u))            
                return path;            

            return new UriBuilder(Uri.UriSchemeHttp, host) { Path = path}.ToString();
        }

        internal void Load(JObject node)
        {
            uid = (string)node["uid"];
            memberId = (string)node["member_id"];
            // Convert.ToString turns a missing email token into an empty string, while the casts
            // below leave missing fields null.
            email = Convert.ToString(node["email"]);
            // The user name is taken from the email field rather than from a separate field.
            userName = email;
            nickName = (string)node["nickname"];
            firstName = (string)node["firstname"];
            lastName = (string)(string)node["lastname"];
            avatarUrl = node.Value<string>("avatar");

            var value = node["created"];
            // DateTime.MinValue is passed as the fallback value for the created date.
            createdDate = DateTimeUtils.DateTimeFromString(Convert.ToString(value), DateTime.MinValue); ;
            // Also sets ProductionManager.MemberSku from sku_type, outside this object's own
            // fields.
            ProductionManager.MemberSku = node.Value<string>("sku_type");
        }

        #region Licenses

        public IInAppPurchaseLicenseCollection Licenses
        {
            get { return licenses; }
        }

        private void ClearLicenses()
        {
            licenses.Clear();
            licenses.ResetLoad();
            licenses.DeleteFile();

            // Production licenses are changed under the collection's SyncRoot so the list is not
            // modified while it is being enumerated here.
            lock (ProductionManager.Instance.Productions.SyncRoot)
            {
                foreach (Production production in ProductionManager.Instance.Productions)
                {
                    production.Licenses.Clear();
                    production.Licenses.ResetLoad();
                    production.Licenses.DeleteFile();
                }
            }
        }

        private void ResetLoadLicenses()
        {
            licenses.Clear();
            licenses.ResetLoad();

            lock (ProductionManager.Instance.Productions.SyncRoot)
            {
                foreach (Production production in ProductionManager.Instance.Productions)
                {
                    production.Licenses.Clear();
                    production.Licenses.ResetLoad();
                }
            }
        }

        #endregion

        #region Events

        protected void OnStatusChanged(object sender, AsyncTaskCompletedEventArgs e)
        {
            // Result is cleared before the event is raised, so StatusChanged subscribers never see
            // the task's result payload.
            e.Result = null;
            if (StatusChanged != null) StatusChanged(sender, e);
        }

        protected void OnInfoChanged(object sender, EventArgs e)
        {
            if (InfoChanged != null)
                InfoChanged(sender, e);
        }

        protected void OnLicenseChanged(object sender, EventArgs e)
        {
            if (LicenseChanged != null)
                LicenseChanged(sender, e);
        }

        /// <summary>
        /// Gives the license collection, which holds this instance, a way to raise LicenseChanged.
        /// </summary>
        internal void FireLicenseChanged(EventArgs e)
        {
            OnLicenseChanged(this, e);
        }
        #endregion
    }
}
