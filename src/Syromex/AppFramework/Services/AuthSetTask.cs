using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Reports licence use records (LicenseUseRecord.Save) for the member.
    /// </summary>
    internal class AuthSetTask : WasClassBTask
    {
        public AuthSetTask(Member member, JArray records)
            : base("auth.license.set", member, new RequestParameter("records", records.ToString(Formatting.None), true))
        {
        }
    }
}
