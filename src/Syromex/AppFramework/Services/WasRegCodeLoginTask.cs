/*
 * Logs in by email and registration code for a product, sending the request token, email, product
 * id and code as the parameters of "member.auth.bycode".
 */
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
	internal class WasRegCodeLoginTask : WasLoginBaseTask
	{
		/// <summary>
		/// The product id is sent as its decimal string.
		/// </summary>
		public WasRegCodeLoginTask(int pid, string email, string regcode, WasToken requestToken) : base("member.auth.bycode", new RequestParameter("request_token", requestToken.Value), new RequestParameter("email", email), new RequestParameter("product_id", pid.ToString()), new RequestParameter("code", regcode))
		{
		}
	}
}
