/*
 * Deletes files without letting exceptions escape, optionally retrying with a pause between
 * attempts. The single-attempt method logs any error through Loger and reports only whether a
 * deletion took place; the retrying overload calls it repeatedly.
 */
using System;
using System.IO;
using System.Threading;

namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// <see cref="File"/>的扩充类
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// 安全的删除指定指定
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>成功删除返回true，反之返回false</returns>
        public static bool SafeDeleteFile(string filePath)
        {
            try
            {
                // A null or empty path or a missing file returns false without logging anything.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
					File.Delete(filePath);
					return true;
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Delete file error:", ex);
            }
            return false;
        }

        /// <summary>
        /// 带重试安全的删除指定指定
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>成功删除返回true，反之返回false</returns>
        public static bool SafeDeleteFile(string filePath, int retryCount)
        {
            bool ret = false;
            // Up to retryCount attempts with a 3 s sleep between them and none after the last;
            // retryCount of 0 or less returns false without trying. A missing file counts as
            // failure, so it sleeps through every attempt.
            for (int i = 0; i < retryCount; i++)
            {
                ret = SafeDeleteFile(filePath);
                if (ret)
                {
                    break;
                }
                else if (i < retryCount - 1)
                {
                    Thread.Sleep(3000);
                }
            }
            return ret;
        }
    }
}
