namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// 字符串的辅助方法。
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 判断字符是否在数组中。
        /// </summary>
        public static bool CharInArray(char c, char[] array)
        {
            return array != null && System.Array.IndexOf(array, c) >= 0;
        }
    }
}
