/*
 * Implements member login flows on top of NeedRequestTokenTask. Each flow runs the matching
 * request task and then updates the shared Member. LoginBaseTask holds the member, logs out the
 * old session only when the account changes, and saves the member after every completion.
 * LoginTask and RegCodeLoginTask follow the same order: validate inputs, get a request token, log
 * in, log out on account change, store name and email, load tokens, load the profile.
 * AutoLoginTask and RequestMemberIdTask run one request without a request token.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    class LoginBaseTask
        : NeedRequestTokenTask
    {
        public LoginBaseTask(Member member, object userState)
            : base(userState)
        {
            this.member = member;
        }

        /// <summary>
        /// Sends member.auth.logout only when a session exists and changedId is true, so logging
        /// into the same account again keeps the session. When that logout task completes, OnLogout
        /// calls member.OnLogout.
        /// </summary>
        protected bool Logout(bool changedId)
        {
            if (member.HasLogon)
            {
                if (changedId)
                {
                    LogoutTask logout = new LogoutTask(member, userState);
                    logout.Completed += new AsyncTaskCompletedEventHandler(OnLogout);
                    if (this.ExecuteTask(logout))
                        return true;
                }
            }

            return false;
        }

        void OnLogout(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (member != null)
                member.OnLogout();
        }
        /// <summary>
        /// Runs on both success and failure, so any changes OnWork made to the member before
        /// failing are also saved.
        /// </summary>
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

        /// <summary>
        /// Assigned once by the constructor. OnWork in each subclass reads and updates it.
        /// </summary>
        protected Member member;
    }

    class LoginTask
        : LoginBaseTask
    {
        string userName;
        string password;

        public LoginTask(Member member, string userName, string password, object userState)
            : base(member, userState)
        {
            this.userName = userName;
            this.password = password; 
        }

        /// <summary>
        /// An empty user name or password fails before any request is sent.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            if (string.IsNullOrEmpty(userName))
                return false;

            if (string.IsNullOrEmpty(password))
                return false;

            if (this.RequestToken())
            {
                // member.auth.login
                WasLoginTask loginTask = new WasLoginTask(userName, password, requestToken);
                if (this.ExecuteTask(loginTask))
                {
                    // Logout runs while the member still holds its old tokens, before LoadTokens
                    // replaces them. Example: a stored id of 5 and a returned MemberId of 7
                    // trigger a logout; equal ids skip it.
                    this.Logout(loginTask.MemberId != member.MemberId);

                    // 保存
                    member.UserName = userName;
                    // The login name is stored as both UserName and Email.
                    member.Email = userName;
                    member.LoadTokens(loginTask.ResultObject, loginTask.LastModifiedTime);

                    // 读取用户信息
                    AsyncTask loadTask = member.GetLoadTask(null);
                    // The profile load's own result is not checked. The task's result comes from
                    // HasLogon afterwards.
                    this.ExecuteTask(loadTask);

                    return member.HasLogon;
                }
            }

            return false;
        }
    }

    class RegCodeLoginTask
        : LoginBaseTask
    {
        int pid;
        string email; 
        string regcode;

        public RegCodeLoginTask(Member member, int pid, string email, string regcode, object userState)
            : base(member, userState)
        {
            this.pid = pid;
            this.email = email;
            this.regcode = regcode; 
        }

        protected override bool OnWork(object workUserState)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            if (string.IsNullOrEmpty(regcode))
                return false;

            if (this.RequestToken())
            {
                // member.auth.login
                WasRegCodeLoginTask regCodeLoginTask = new WasRegCodeLoginTask(pid, email, regcode, requestToken);
                if (this.ExecuteTask(regCodeLoginTask))
                {
                    // The same logout-before-load order as LoginTask applies here. The returned
                    // MemberId is compared with member.Id to decide whether the account changed.
                    this.Logout(regCodeLoginTask.MemberId != member.Id);

                    // 保存
                    member.UserName = email;
                    member.Email = email;
                    member.LoadTokens(regCodeLoginTask.ResultObject, regCodeLoginTask.LastModifiedTime);

                    // 读取用户信息
                    AsyncTask loadTask = member.GetLoadTask(null);
                    this.ExecuteTask(loadTask);

                    return member.HasLogon;
                }
            }

            return false;
        }
    }

    class AutoLoginTask
        : LoginBaseTask
    {
        public AutoLoginTask(Member member, object userState)
            : base(member, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            // WasAutoLoginTask is built from the member alone, with no request token and no
            // profile reload. HasLogon is set only when the request succeeds.
            WasAutoLoginTask autoLoginTask = new WasAutoLoginTask(member);
            bool result = this.ExecuteTask(autoLoginTask);
            if (result)
            {
                member.LoadTokens(autoLoginTask.ResultObject, autoLoginTask.LastModifiedTime);
                member.HasLogon = result; 
            }

            return result;
        }
    }

    class RequestMemberIdTask
        : LoginBaseTask
    {
        public RequestMemberIdTask(Member member, object userState)
            : base(member, userState)
        {
        }

        protected override bool OnWork(object workUserState)
        {
            // Only TempMemberId is set; tokens and HasLogon are left unchanged, though the base
            // class still saves the member on completion.
            WasRequestNewMemberId requestTask = new WasRequestNewMemberId();
            bool result = this.ExecuteTask(requestTask);
            if (result)
            {
                member.TempMemberId = requestTask.NewMemberId; 
            }

            return result;
        }
    }
}
