/*
 * Fetches a request token through "common.request.get", with no parameters. The token is built
 * from "request_token" and "expires_in" and stamped with LastModifiedTime; with no result object
 * it is empty.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class WasRequestTokenTask : WasRequestTask
	{
		private const string commonrequestget = "common.request.get";

		public WasToken RequestToken
		{
			get
			{
				WasToken wasToken = new WasToken();
				JObject resultObject = this.ResultObject;
				if (resultObject != null)
				{
					wasToken.Init(((object)resultObject["request_token"]).ToString(), this.LastModifiedTime, ((object)resultObject["expires_in"]).ToString());
				}
				return wasToken;
			}
		}

		public WasRequestTokenTask() : base("common.request.get", true, new RequestParameter[0])
		{
		}
	}
}
