/*
 * Makes a member's web-service call by first getting a new request token. It then replaces any
 * request_token, member_id and refresh_token parameters with that token and the member's current
 * values before the base request runs.
 */
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// A call made for a member with a fresh request token: it carries "request_token",
    /// "member_id" and the member's "refresh_token".
    /// </summary>
    internal class WasClassATask : WasRequestTask
    {
        protected Member member;

        public WasClassATask(string method, Member member, params RequestParameter[] parameters)
            : base(method, true, parameters)
        {
            this.member = member;
        }

        protected override bool OnWork(object workUserState)
        {
            WasRequestTokenTask requestTokenTask = new WasRequestTokenTask();
            // If no request token is obtained, the call is not sent.
            if (!this.ExecuteTask(requestTokenTask))
            {
                return false;
            }

            // Removing first keeps each of these names once, whatever the caller passed in.
            parameters.RemoveAll(p => p.Name == "request_token" || p.Name == "member_id" || p.Name == "refresh_token");
            parameters.Add(new RequestParameter("request_token", requestTokenTask.RequestToken.Value));
            parameters.Add(new RequestParameter("member_id", member.MemberId));
            parameters.Add(new RequestParameter("refresh_token", member.RefreshToken.Value));
            return base.OnWork(workUserState);
        }
    }
}
