/*
 * Runs "common.access.refresh" to exchange a member's refresh token, together with a request
 * token, for a new access token. The expiry is read from "expires_in" rather than
 * "access_token_expires".
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class WasRefreshTokenTask : WasRequestTask
	{
		private const string commonaccessrefresh = "common.access.refresh";

		public WasToken AccessToken
		{
			get
			{
				WasToken wasToken = new WasToken();
				JObject resultObject = this.ResultObject;
				if (resultObject != null)
				{
					wasToken.Init(((object)resultObject["access_token"]).ToString(), this.LastModifiedTime, ((object)resultObject["expires_in"]).ToString());
				}
				return wasToken;
			}
		}

		/// <summary>
		/// The member id and refresh token are taken from the member itself.
		/// </summary>
		public WasRefreshTokenTask(Member member, WasToken requestToken) : this(member.MemberId, requestToken, member.RefreshToken)
		{
		}

		public WasRefreshTokenTask(string memberId, WasToken requestToken, WasToken refreshToken) : base("common.access.refresh", true, new RequestParameter("request_token", requestToken.Value), new RequestParameter("refresh_token", refreshToken.Value), new RequestParameter("member_id", memberId))
		{
		}
	}
}
