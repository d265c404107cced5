/*
 * Registers a new account. After obtaining a request token it runs WasRegisterTask. When a result
 * object comes back, it replaces the current session with the new member's tokens, records the
 * user name and email, and runs the member's load task. The outcome is member.HasLogon, not the
 * load task's own result.
 */
using System;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    internal class RegisterTask : LoginBaseTask
    {
        private string userName;
        private string password;
        private string nickName;
        private string email;
        
        public RegisterTask(Member member, string userName, string password, string nickName, string email, Object userState)
            : base(member, userState)
        {
            this.userName = userName;
            this.password = password;
            this.nickName = nickName;
            this.email = email;
        }

        protected override bool OnWork(object workUserState)
        {
            if (RequestToken())
            {
                WasRegisterTask task = new WasRegisterTask(userName, password, nickName, email, requestToken);
                if (ExecuteTask(task))
                {
                    if (task.ResultObject != null)
                    {
                        // The argument is true when the registered member id differs from the
                        // current member's.
                        this.Logout(task.MemberId != member.MemberId);
                        member.LoadTokens(task.ResultObject, task.LastModifiedTime);
                        member.UserName = userName;
                        member.Email = email;
                        
                        ExecuteTask(member.GetLoadTask(null));

                        return member.HasLogon;
                    }
                }                
            }
            return false;
        }

    }
}
