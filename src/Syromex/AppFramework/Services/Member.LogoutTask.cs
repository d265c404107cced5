/*
 * Wraps the member.auth.logout call for a member. canRefreshToken is cleared so this request does
 * not attempt a token refresh.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    class LogoutTask
        : WasClassBTask
    {
        const string memberauthlogout = "member.auth.logout";

        public LogoutTask(Member member, object userState)
            : base(memberauthlogout, member)
        {
            this.canRefreshToken = false;
            this.userState = userState;
        }
    }
}
