/*
 * Runs the "member.auth.auto" request for a member and exposes the access token, refresh token and
 * member id from its JSON result. Each token is stamped with the task's LastModifiedTime together
 * with its expiry field. With no result object the getters return an empty token or an empty
 * string. If a key is missing, the JObject indexer yields null and ToString throws.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class WasAutoLoginTask : WasClassATask
	{
		private const string memberautologin = "member.auth.auto";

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
		/// No extra request parameters are sent; the base class gets only the method name and the
		/// member.
		/// </summary>
		public WasAutoLoginTask(Member member) : base("member.auth.auto", member, new RequestParameter[0])
		{
		}
	}
}
