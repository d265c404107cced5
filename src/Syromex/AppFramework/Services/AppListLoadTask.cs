/*
 * Requests the app.info.allapp list for a member, sending the platform as converted by
 * ProductionPlatformHelper.ToWASString.
 */
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class AppListLoadTask : WasRequestTask
    {
        public AppListLoadTask(string memberId, ProductionPlatform platform)
            : base("app.info.allapp", true,
		new RequestParameter("platform", ProductionPlatformHelper.ToWASString(platform)),
            new RequestParameter("member_id", memberId)
            )
        { }

    }
}
