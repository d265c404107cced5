/*
 * Computes MD5 digests of byte arrays, streams, text and files, creating and disposing a separate
 * MD5 instance on every call so no state is shared between calls. The text and file overloads pass
 * the 16-byte digest to ByteArrayToHex.Convert to get a string.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace A
{
    public static class Md5Helper
    {
        /// <summary>
        /// 计算数据的128位MD5值
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>128位MD5值</returns>
        public static byte[] ComputeHash(byte[] data)
        {
            using (MD5 osMD5 = MD5.Create())
            {
                return osMD5.ComputeHash(data);
            }
        }

        /// <summary>
        /// Hashes from the stream's current position to its end; the stream is not disposed here,
        /// so the caller keeps ownership of it.
        /// </summary>
        public static byte[] ComputeHash(System.IO.Stream stream)
        {
            using (MD5 osMD5 = MD5.Create())
            {
                return osMD5.ComputeHash(stream);
            }
        }
        /// <summary>
        /// 算法将文本生成的128位二进制数字
        /// 转成32位字符
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="encoding">文本编码</param>
        /// <returns>32位字符</returns>
        public static string ComputeHash(string text, Encoding encoding)
        {
            using (MD5 osMD5 = MD5.Create())
            {
                // The same text gives different bytes, and so a different hash, under different
                // encodings.
                byte[] arrText = encoding.GetBytes(text);
                return ByteArrayToHex.Convert(
                    osMD5.ComputeHash(arrText));
            }
        }


        /// <summary>
        /// MD5码计算(文件读取)
        /// 算法将文件内容生成的128位二进制数字
        /// 转成32位字符
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>32位字符</returns>
        public static string ComputeFileHash(string filePath)
        {
            // File.OpenRead throws if the path cannot be opened, and the using block closes the
            // file even when hashing throws.
            using (FileStream fsText = File.OpenRead(filePath))
            {
                using (MD5 osMD5 = MD5.Create())
                {
                    return ByteArrayToHex.Convert(
                       osMD5.ComputeHash(fsText));
                }
            }
        }
    }
}
