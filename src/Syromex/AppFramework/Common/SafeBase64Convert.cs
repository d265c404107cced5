using System;

namespace Syromex.AppFramework.Common
{
    public static class SafeBase64Convert
    {
        /// <summary>
        /// Base64 that can travel in a URL or form value unescaped: '+' becomes '-', '/' becomes
        /// '_', and the '=' padding is dropped.
        /// </summary>
        public static string ToBase64String(byte[] inArray)
        {
            return Convert.ToBase64String(inArray).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
