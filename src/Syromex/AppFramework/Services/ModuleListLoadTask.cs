using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class ModuleListLoadTask : WasRequestTask
    {
        public ModuleListLoadTask(Production production)
            : base("app.info.modulelist", true,
            new RequestParameter("app_id", production.Id), new RequestParameter("app_ver", production.VersionCode.ToString())
            )
        { }

        // The list may come as a plain array, which ResultObject leaves out.
        public override object Result
        {
            get { return jresponse; }
        }
    }
}
