using System;

namespace Syromex.AppFramework.Common
{
    public static class EnumUtils
    {
        /// <summary>
        /// Parses a stored enum name (or number), ignoring case. Null, empty or unknown text gives
        /// defaultValue.
        /// </summary>
        public static T ToEnum<T>(string value, T defaultValue) where T : struct
        {
            T result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value, true, out result))
            {
                return result;
            }
            return defaultValue;
        }
    }
}
