/*
 * Small string helpers that accept null: CharInArray returns false for a null array,
 * IsNullOrWhiteSpace returns true for null, and SplitLines hands null or empty text back
 * unchanged.
 */
using System;
using System.Collections.Generic;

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

        /// <summary>
        /// null、空串或只含空白字符时返回 true。
        /// </summary>
        public static bool IsNullOrWhiteSpace(string value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!char.IsWhiteSpace(value[i]))
                    {
                        return false;
                    }
                }
            }
            // Reached for null, for an empty string (the loop never runs) and when every character
            // is whitespace.
            return true;
        }

        /// <summary>
        /// 把服务端文本中的换行（"\n" 转义、LF 或 CR LF）统一为 Environment.NewLine。null 原样返回。
        /// </summary>
        public static string SplitLines(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // The escaped two-character sequence backslash-n becomes a real LF first, then CR LF
            // is folded to LF so no CR is left at a line end; for example a, backslash-n, b, CR
            // LF, c splits into a, b and c.
            string[] lines = text.Replace("\\n", "\n").Replace("\r\n", "\n").Split('\n');
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// 用分隔符连接各个字符串。
        /// </summary>
        public static string Join(string separator, IEnumerable<string> values)
        {
            return string.Join(separator, values);
        }
    }
}
