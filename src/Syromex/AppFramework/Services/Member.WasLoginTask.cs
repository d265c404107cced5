/*
 * Turns login responses into a member's session. A base task reads the access and refresh tokens,
 * their expiry strings and the member id from the parsed result, and stamps each token with the
 * response's last-modified time. The password login sends the request token, user name and
 * password, and hands a failed response to a collecting task under the user name. Two result tasks
 * apply a login result obtained elsewhere to a Member: they load its tokens, run the member's load
 * task, set or read HasLogon, and save the member on completion. Both expose the member as their
 * result.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.COM;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    class WasLoginBaseTask
        : WasRequestTask
    {
        public WasLoginBaseTask(string method,params RequestParameter[] parameters)
            : base(method, true, parameters)
        {
        }

        /// <summary>
        /// A new token is built on every read, and an uninitialised WasToken is returned when
        /// ResultObject is null, so callers never receive null.
        /// </summary>
        public WasToken AccessToken
        {
            get
            {
                WasToken accessToken = new WasToken();

                JObject result = ResultObject;
                if (result != null)
                {
                    // The expiry is passed on as the raw access_token_expires string, together
                    // with the response's LastModifiedTime.
                    accessToken.Init(result["access_token"].ToString(), LastModifiedTime, result["access_token_expires"].ToString()); 
                }

                return accessToken; 
            }
        }

        public WasToken RefreshToken
        {
            get
            {
                WasToken refreshToken = new WasToken();

                JObject result = ResultObject;
                if (result != null)
                {
                    refreshToken.Init(result["refresh_token"].ToString(), LastModifiedTime, result["refresh_token_expires"].ToString());
                }

                return refreshToken; 
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no result, so a
        /// string.IsNullOrEmpty check covers both cases.
        /// </summary>
        public string MemberId
        {
            get
            {
                JObject result = ResultObject;
                if (result != null)
                {
                    return result["member_id"].ToString(); 
                }

                return string.Empty; 
            }
        }
    }

    class WasLoginTask
        : WasLoginBaseTask
    {
        const string memberauthlogin = "member.auth.login";
        string userName;
        /// <summary>
        /// The user name is also kept so that ResponseException can report failures under it.
        /// </summary>
        public WasLoginTask(string userName, string password, WasToken requestToken)
            : base(memberauthlogin, new RequestParameter("request_token", requestToken.Value),
            new RequestParameter("username", userName), new RequestParameter("password", password))
        {
            this.userName = userName;
        }
        /// <summary>
        /// A failed response is not rethrown here; it is passed with the user name to a
        /// CollectExceptionTask, which is then started.
        /// </summary>
        protected override void ResponseException(string response)
        {
            CollectExceptionTask collectTask = new CollectExceptionTask(this.userName, response, null, null);
            collectTask.Start();
        }
    }

    class ThirdPartyLoginResultTask
        : WasLoginTask
    {
        Member member;
        string loginresult;

        /// <summary>
        /// This task sends no login request, so the base gets empty credentials and a new WasToken;
        /// the result string is parsed later in OnWork.
        /// </summary>
        public ThirdPartyLoginResultTask(Member member, string loginresult, object userState)
            : base(string.Empty, string.Empty, new WasToken())
        {
            this.member = member;
            this.userState = userState;
            this.loginresult = loginresult; 
        }

        /// <summary>
        /// Returns true only when a session existed and ExecuteTask reports that the logout child
        /// succeeded.
        /// </summary>
        protected bool Logout()
        {
            if (member.HasLogon)
            {
                LogoutTask logout = new LogoutTask(member, userState);
                if (this.ExecuteTask(logout))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A result rejected by CheckResponse leaves the member untouched and fails the task.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            if (CheckResponse(loginresult))
            {
                // Logout runs while the member still holds its earlier state, before LoadTokens
                // replaces the tokens; its return value is ignored.
                this.Logout();
                member.LoadTokens(ResultObject, LastModifiedTime);
                member.isThirdPartyLogin = true;

                // 读取用户信息
                AsyncTask loadTask = member.GetLoadTask(null);
                this.ExecuteTask(loadTask);

                // Success depends on HasLogon after the load task, so a load that leaves the
                // member logged off fails the task even though the tokens were stored.
                return member.HasLogon;
            }

            return false;
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            base.OnCompleted(e);
            member.Save();
        }

        public override object Result
        {
            get
            {
                return member;
            }
        }
    }

    /// <summary>
    /// The login info arrives already parsed, with its timestamp, so no response check is made
    /// before it is applied.
    /// </summary>
    class PurchaseLoginResultTask : AsyncTask
    {
        Member member;
        JObject loginInfo;
        DateTime lastModifiedTime;

        public PurchaseLoginResultTask(Member member, JObject loginInfo, DateTime lastModifiedTime, object userState)
        {
            this.member = member;
            this.loginInfo = loginInfo;
            this.lastModifiedTime = lastModifiedTime;
            this.userState = userState;
        }

        protected bool Logout()
        {
            if (member.HasLogon)
            {
                LogoutTask logout = new LogoutTask(member, userState);
                logout.Completed += new AsyncTaskCompletedEventHandler(OnLogout);
                if (this.ExecuteTask(logout))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the logout child's Completed event and lets the member react to the logout.
        /// </summary>
        void OnLogout(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (member != null)
                member.OnLogout();
        }

        protected override bool OnWork(object workUserState)
        {
            // HasLogon is captured before anything changes the member, because the branch below
            // needs the earlier state.
            bool isLogon = member.HasLogon;

            string uidObj = loginInfo.Value<string>("member_id");
            if (!string.IsNullOrEmpty(uidObj))
            {
                member.LoadTokens(loginInfo, lastModifiedTime);

                // A member that was already logged on only gets new tokens; the load task runs
                // only for a member that was logged off.
                if (isLogon == false)
                {
                    // 读取用户信息
                    AsyncTask loadTask = member.GetLoadTask(null);
                    this.ExecuteTask(loadTask);
                }

                // An empty MemberId after loading marks the member as logged off and fails the
                // task.
                member.HasLogon = !string.IsNullOrEmpty(member.MemberId);

                return member.HasLogon;
            }

            return false;
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            base.OnCompleted(e);
            member.Save();
        }

        public override object Result
        {
            get
            {
                return member;
            }
        }
    }
}
