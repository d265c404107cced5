/*
 * Changes a member's password in two steps. MemberChangePasswordTask first obtains a request
 * token, then runs WasChangePasswordTask. That task sends member.password.update with the member
 * id, the token, the old and new passwords and the member's access token.
 */
using System;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Services
{
    internal class WasChangePasswordTask : WasRequestTask
    {
        public WasChangePasswordTask(Member member, string oldpassword, string newpassword, WasToken refreshToken)
            : base("member.password.update",true, new RequestParameter("member_id", member.Id), new RequestParameter("request_token", refreshToken.Value), new RequestParameter("old_password", oldpassword), new RequestParameter("new_password", newpassword), new RequestParameter("access_token", member.AccessToken.Value))
        {
        }
    }
    internal class MemberChangePasswordTask : NeedRequestTokenTask
    {
        private Member member;
        private string oldpassword;
        private string newpassword;

        public MemberChangePasswordTask(Member member, string oldpassword, string newpassword, Object userState)
            : base(userState)
        {
            this.member = member;
            this.oldpassword = oldpassword;
            this.newpassword = newpassword;
        }

        protected override bool OnWork(object workUserState)
        {
            // Without a request token no update is sent and the task reports failure; otherwise
            // the result is that of the inner request.
            if (RequestToken())
            {
                WasChangePasswordTask task2 = new WasChangePasswordTask(member, this.oldpassword,this.newpassword, requestToken);
                return ExecuteTask(task2);
            }
            return false;
        }
    }
}
