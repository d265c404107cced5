using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Org.BouncyCastle.Crypto.Digests;
namespace Syromex.AppFramework.Common
{
    public static class HashHelper
    {
        /// <summary>
        /// Computes the MD5 from the given bytes.
        /// </summary>
        /// <param name="buffer">A bytes array contains the bytes to be computed.</param>
        public static byte[] ComputeMD5(byte[] buffer)
        {
            try
            {
                using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
                {
                    // Uses the platform MD5 provider first and falls back to the BouncyCastle
                    // digest when the provider throws InvalidOperationException.
                    return provider.ComputeHash(buffer);
                }
            }
            catch (InvalidOperationException)
            {
                //Fixed "This implementation is not part of the Windows Platform FIPS validated cryptographic algorithms" problem in Windows 7.
                MD5Digest md5 = new MD5Digest();
                md5.BlockUpdate(buffer, 0, buffer.Length);
                byte[] result = new byte[md5.GetDigestSize()];
                md5.DoFinal(result, 0);
                return result;

            }
        }

        /// <summary>
        /// Computes the MD5 from the specified stream.
        /// </summary>
        /// <param name="stream">The Stream contains the bytes to be computed.</param>
        /// <remarks>
        /// The stream is not needed to be seekable. The function stops when it reach 
        /// end of the stream. If you don't want the stream to get closed use 
        /// <code>IOStream.SubStream</code> to get a substream of the stream.
        /// </remarks>
        public static byte[] ComputeMD5(Stream stream)
        {
            try
            {
                using (MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider())
                {
                    return provider.ComputeHash(stream);
                }
            }
            catch (InvalidOperationException)
            {
                //Fixed "This implementation is not part of the Windows Platform FIPS validated cryptographic algorithms" problem in Windows 7.
                MD5Digest md5 = new MD5Digest();
                // The stream is read in 4096-byte chunks until Read returns 0, so the stream does
                // not need to be seekable.
                byte[] buffer = new byte[4096];
                int cb = -1;
                while ((cb = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    md5.BlockUpdate(buffer, 0, cb);
                }
                byte[] result = new byte[md5.GetDigestSize()];
                md5.DoFinal(result, 0);
                return result;

            }

        }

        /// <summary>
        /// Computes the MD5 from the specified string.
        /// </summary>
        /// <param name="value">The string need to be computed.</param>
        /// <param name="encoding">The <see cref="Encoding"/> used when encoding the string.</param>
        public static string ComputeMD5(string value, Encoding encoding)
        {
            // The result is a hex string of the digest, and the same text gives different hashes
            // under different encodings.
            byte[] bytes = encoding.GetBytes(value);
            return ByteArrayHelper.ToHexString(ComputeMD5(bytes));
        }

        public static string ComputeFileMD5(string fileName)
        {
            // ReadWrite sharing lets a file that another process still holds open for writing be
            // hashed.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ByteArrayHelper.ToHexString(ComputeMD5(stream));
            }
        }
    }
}
