/*
 * Prepares a third-party login by building a request URL that carries request_token; Result
 * returns that URL, which stays null until OnWork has run.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;


namespace Syromex.AppFramework.Services
{
    internal class WasThirdPartyLoginTask : WasRequestTask
    {
        public WasThirdPartyLoginTask(string method, WasToken requestToken)
            : base(method, true, new RequestParameter("request_token", requestToken.Value))
        {
        }

        protected override bool OnWork(object workUserState)
        {
            AutoTimestampAndFingerPrint();
            // OnWork builds and stores the URL only and sends nothing.
            loginUrl = base.BuildRequestUrl(out var _, out var _);
            return true;
        }

        public override object Result => loginUrl;

        private string loginUrl;
    }
}
