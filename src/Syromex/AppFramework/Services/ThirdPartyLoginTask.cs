/*
 * Asks the server for a third-party login URL. After obtaining a request token, OnWork maps the
 * provider to its OAuth method name and runs WasThirdPartyLoginTask. The returned string becomes
 * this task's Result.
 */
using System;
using Newtonsoft.Json.Linq;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    class ThirdPartyLoginTask
        : NeedRequestTokenTask
    {
        public ThirdPartyLoginTask(ThirdPartyLoginType loginType, object userState)
            : base(userState)
        {
            this.loginType = loginType;
        }

        protected override bool OnWork(object workUserState)
        {
            if (this.RequestToken())
            {
                string method = string.Empty;
                switch (loginType)
                {
                    case ThirdPartyLoginType.Facebook:
                        method = "oauth.fb.login";
                        break;
                    case ThirdPartyLoginType.Twitter:
                        method = "oauth.twitter.login";
                        break;
                    case ThirdPartyLoginType.Google:
                        method = "oauth.google.login";
                        break;
                    default:
                        // An unlisted provider throws inside OnWork instead of returning false.
                        throw new ArgumentOutOfRangeException(loginType.ToString());
                }

                WasThirdPartyLoginTask loginTask = new WasThirdPartyLoginTask(method, requestToken);
                bool result = this.ExecuteTask(loginTask);
                if (result)
                {
                    // A result that is not a string becomes null through the as-cast, which makes
                    // the task fail.
                    this.loginUrl =loginTask.Result as string;
                }
            }

            // Success means a URL was obtained. A failed request-token or login call leaves
            // loginUrl null.
            return loginUrl != null;
        }

        public override object Result
        {
            get
            {
                return loginUrl;
            }
        }

        string loginUrl;
        ThirdPartyLoginType loginType; 
    }
}
