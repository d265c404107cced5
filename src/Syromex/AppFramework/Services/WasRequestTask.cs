/*
 * Defines the web-service calls for app information, forced upgrades, pricing, bundles and
 * recommendations. Each is a WasRequestTask subclass that fixes the method name and parameters.
 * Just before the request runs, the base class replaces any timestamp and fingerprint parameters
 * with fresh ones, taken from OnlineDateTime and ClientSignManager. Results are read from the
 * parsed JSON, and the force-update task also accepts an empty or "null" reply as success with no
 * update.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// One call of the web service: Config.WasServiceUrl + "?method=" + method, then the parameters. With
    /// autoTimestampAndFingerPrint the call carries "timestamp" and "fingerprint".
    /// </summary>
    class WasRequestTask : HttpRequestJsonTask
    {
        /// <summary>
        /// Shared schedulers: one allows four requests at once, the other runs them one at a time.
        /// </summary>
        public static readonly AsyncTaskParallelScheduler Scheduler = new AsyncTaskParallelScheduler(4);
        public static readonly AsyncTaskParallelScheduler SingleTaskScheduler = new AsyncTaskParallelScheduler(1);

        private bool autoTimestampAndFingerPrint;

        public WasRequestTask(string method, bool autoTimestampAndFingerPrint, params RequestParameter[] parameters)
            : base(Config.WasServiceUrl + "?method=" + method, parameters)
        {
            this.autoTimestampAndFingerPrint = autoTimestampAndFingerPrint;
        }

        protected void AutoTimestampAndFingerPrint()
        {
            // Removing first means a task that runs again sends one fresh pair instead of stale or
            // duplicate values.
            parameters.RemoveAll(p => p.Name == "timestamp" || p.Name == "fingerprint");
            // The timestamp follows OnlineDateTime, so it uses the server-anchored clock once that
            // clock has been started.
            parameters.Add(new RequestParameter("timestamp", DateTimeUtils.ToEpoch(OnlineDateTime.Now).ToString()));
            parameters.Add(new RequestParameter("fingerprint", ClientSignManager.ClientSign));
        }

        protected override bool OnWork(object workUserState)
        {
            if (autoTimestampAndFingerPrint)
            {
                AutoTimestampAndFingerPrint();
            }
            return base.OnWork(workUserState);
        }
    }

    class WasRequestNewMemberId : WasRequestTask
    {
        const string commonrequestfet = "member.info.getTmpMemberId";
        public WasRequestNewMemberId()
            : base(commonrequestfet, true)
        {
        }

        public string NewMemberId
        {
            get
            {
                var jo = ResultObject;
                if (jo != null)
                {
                    return jo["tmp_member_id"].ToString();
                }
                // Empty when no parsed result is available.
                return string.Empty;
            }
        }
    }

    class AppInfoGetTask : WasRequestTask
    {
        public AppInfoGetTask(string appId)
            : base("app.info.get", true, new RequestParameter("app_id", appId))
        {
        }
    }
    class AppInfoUpgradeTask : WasRequestTask
    {
        public AppInfoUpgradeTask(string appId)
            : base("app.info.upgrade", true, new RequestParameter("app_id", appId))
        {
        }
    }

    class AppForceUpateTask : WasRequestTask
    {
        public AppForceUpateTask(string appId, string lang, string ver)
            : base("app.version.force", true,
            new RequestParameter("app_id", appId),
            new RequestParameter("lang", lang),
            new RequestParameter("version_name", ver))
        {

        }
        bool isUpdate;
        string updateUrl;
        string md5hash;    
        protected override bool CheckResponse(string response)
        {
            System.Diagnostics.Trace.WriteLine(string.Concat("AppForceUpateTask.CheckResponse :",response));
            bool checkResult = false;
            // An empty or literal "null" reply counts as success and leaves isUpdate false,
            // meaning no forced update.
            if (string.IsNullOrEmpty(response) || string.Compare("null", response) == 0)
            {
                checkResult = true;
            }
            else
            {
                // A forced update is recorded only when the base check passes; the URL and hash
                // then come from the JSON reply.
                checkResult = base.CheckResponse(response);
                if (checkResult)
                {
                    isUpdate = true;
                    updateUrl = jresponse["full_download_url"].ToString();

                    // When the service returns this exact URL, the fixed installer URL below is
                    // used instead.
                    if (string.Compare("https://www.baidu.com", updateUrl) == 0)
                    {
                        updateUrl = "http://updates.example/upgrade/full_installer.exe";
                    }

                    md5hash = jresponse["md5_hash"].ToString();
                }
            }
            return checkResult;
        }

        /// <summary>
        /// False unless CheckResponse accepted a non-empty, non-"null" reply.
        /// </summary>
        public bool IsForceUpate
        {
            get
            {
                return isUpdate;
            }
        }
        public string UpdateUrl
        {
            get
            {
                return updateUrl;
            }
        }
        public string Md5hash
        {
            get { return md5hash; }
        }
      
    }

    class AppPriceGetTask : WasRequestTask
    {
        public AppPriceGetTask(string memberId, string appId, string function_id, string price_type, object userState)
            : base("appfunc.info.price", true,
            new RequestParameter("member_id", memberId),
            new RequestParameter("app_id", appId),
            new RequestParameter("function_id", function_id),
            new RequestParameter("price_type",price_type))
        {
            // Kept so the completion handler can tell which price request finished.
            this.userState = userState;
        }
    }

    class AppBundleListsGetTask : WasRequestTask
    {
        public AppBundleListsGetTask(string memberId, string appId, string function_id)
            : base("appfunc.bundle.lists", true,
            new RequestParameter("member_id", memberId),
            new RequestParameter("app_id", appId),
            new RequestParameter("function_id", function_id))
        {
        }
    }

    class AppRecommandGetTask : WasRequestTask
    {
        public AppRecommandGetTask(string function_id)
            : base("appfunc.recommend.get", true,
            new RequestParameter("function_id", function_id))
        {
        }
    }
}
