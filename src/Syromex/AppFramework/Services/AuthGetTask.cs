using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Fetches the member's licences, of one product or of every product of a platform. The
    /// result holds one object per licence, keyed by the server.
    /// </summary>
    internal class AuthGetTask : WasClassBTask
    {
        public AuthGetTask(Member member, string productionId)
            : base("auth.license.get", member, new RequestParameter("app_id", productionId))
        {
        }

        public AuthGetTask(Member member, ProductionPlatform platform)
            : base("auth.license.get", member, new RequestParameter("platform", ProductionPlatformHelper.ToWASString(platform)))
        {
        }
    }
}
