using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// A call on a signed-in member's data: it carries "member_id" and "access_token". An access
    /// token that has expired is first renewed through common.access.refresh with the member's
    /// refresh token, unless canRefreshToken is off.
    /// </summary>
    internal class WasClassBTask : WasRequestTask
    {
        protected Member member;
        protected bool canRefreshToken = true;

        public WasClassBTask(string method, Member member, params RequestParameter[] parameters)
            : base(method, true, parameters)
        {
            this.member = member;
        }

        protected override bool OnWork(object workUserState)
        {
            if (canRefreshToken && !member.AccessToken.IsValid && member.RefreshToken.IsValid)
            {
                if (!RefreshToken())
                {
                    return false;
                }
            }

            parameters.RemoveAll(p => p.Name == "member_id" || p.Name == "access_token");
            parameters.Add(new RequestParameter("member_id", member.MemberId));
            parameters.Add(new RequestParameter("access_token", member.AccessToken.Value));
            return base.OnWork(workUserState);
        }

        /// <summary>
        /// The new access token is stored with the member right away.
        /// </summary>
        protected bool RefreshToken()
        {
            WasRequestTokenTask requestTokenTask = new WasRequestTokenTask();
            if (this.ExecuteTask(requestTokenTask))
            {
                WasRefreshTokenTask refreshTask = new WasRefreshTokenTask(member, requestTokenTask.RequestToken);
                if (this.ExecuteTask(refreshTask))
                {
                    member.AccessToken = refreshTask.AccessToken;
                    member.Save();
                    return true;
                }
            }

            return false;
        }
    }
}
