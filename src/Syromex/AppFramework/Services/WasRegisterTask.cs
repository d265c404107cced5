/*
 * Registers a new member through "member.auth.register" and exposes the access token, refresh
 * token and member id from the JSON result. Each token is stamped with the task's LastModifiedTime
 * and its expiry field. An absent result gives empty values, while a missing key makes ToString
 * throw on null.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class WasRegisterTask : WasRequestTask
	{
		private const string memberauthregister = "member.auth.register";

		public WasToken AccessToken
		{
			get
			{
				WasToken wasToken = new WasToken();
				JObject resultObject = this.ResultObject;
				if (resultObject != null)
				{
					wasToken.Init(((object)resultObject["access_token"]).ToString(), this.LastModifiedTime, ((object)resultObject["access_token_expires"]).ToString());
				}
				return wasToken;
			}
		}

		public WasToken RefreshToken
		{
			get
			{
				WasToken wasToken = new WasToken();
				JObject resultObject = this.ResultObject;
				if (resultObject != null)
				{
					wasToken.Init(((object)resultObject["refresh_token"]).ToString(), this.LastModifiedTime, ((object)resultObject["refresh_token_expires"]).ToString());
				}
				return wasToken;
			}
		}

		public string MemberId
		{
			get
			{
				JObject resultObject = this.ResultObject;
				if (resultObject != null)
				{
					return ((object)resultObject["member_id"]).ToString();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Besides the account fields, the request sends MemberServices.DataCollectionMemberId as
		/// "tmp_member_id", so this temporary id goes along with the registration.
		/// </summary>
		public WasRegisterTask(string userName, string password, string nickName, string email, WasToken requestToken) : base("member.auth.register", true, new RequestParameter("request_token", requestToken.Value), new RequestParameter("username", userName), new RequestParameter("password", password), new RequestParameter("nickname", nickName), new RequestParameter("email", email), new RequestParameter("tmp_member_id", MemberServices.DataCollectionMemberId))
		{
		}
	}
}
