using System;
using System.Runtime.CompilerServices;

namespace Syromex.AppFramework.Common
{
    public static class VersionHelper
    {
        /// <summary>
        /// 将版本号转换为四段版本号
        /// </summary>
        public static Version GetFourFieldVersion(this Version ver)
        {
            if (ver.Major >= 0 && ver.Minor >= 0 && ver.Revision >= 0 && ver.Build >= 0)
                return ver;

            int major = Math.Max(0, ver.Major);
            int minor = Math.Max(0, ver.Minor);
            int build = Math.Max(0, ver.Revision);
            int revision = Math.Max(0, ver.Build);

            // The third argument holds ver.Build and the fourth holds ver.Revision, so the field
            // order matches the input.
            return new Version(major, minor, revision, build);
        }
    }
}
