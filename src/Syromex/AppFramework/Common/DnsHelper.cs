using System.Net;

namespace Syromex.AppFramework.Common
{
    public static class DnsHelper
    {
        /// <summary>
        /// Every address the host name resolves to; an IP address string gives itself.
        /// </summary>
        public static IPAddress[] GetAllHostAddresses(string host)
        {
            return Dns.GetHostAddresses(host);
        }
    }
}
