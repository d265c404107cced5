/*
 * Feeds a set of standalone helpers fixed inputs and compares each result with a known value or
 * with the matching framework routine. The helpers are a checksum, a zip stream cipher, a Base64
 * variant, an MD5 hex digest, an extended timestamp tag, path and temp-file helpers, file time
 * setters, a pass-through stream, string encryption and stream copying. Files go into a temporary
 * folder unique to the test instance, and Dispose removes that folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using A;
using MiroLio.com.IO;
using renmeRen;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// The helpers of the other versions' code (src/A, renmeRen, MiroLio, loose files).
    /// </summary>
    public class SideCodeTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here, so Dispose checks that it exists before deleting it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sidecode-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
            {
                // The delete is recursive because the temp file made by the test is still inside
                // the folder.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void HelpersComputeRightResults()
        {
            byte[] text = Encoding.ASCII.GetBytes("Wikipedia");

            Adler32 adler = new Adler32();
            adler.Update(text);
            // The expected checksum is a long literal so that its type matches Value in
            // Assert.Equal.
            Assert.Equal(0x11E60398L, adler.Value);

            // Raw keys of the empty password; cipher text worked out independently.
            byte[] key = { 0x78, 0x56, 0x34, 0x12, 0x89, 0x67, 0x45, 0x23, 0x90, 0x78, 0x56, 0x34 };
            byte[] plain = Encoding.ASCII.GetBytes("side code");
            ClassicZipCryptoManaged zip = new ClassicZipCryptoManaged();
            // The encryptor and decryptor are built from the same raw key bytes with no IV, and
            // the round trip on the next line shows that decryption restores the plain bytes.
            byte[] cipher = zip.CreateEncryptor(key, null).TransformFinalBlock(plain, 0, plain.Length);
            Assert.Equal("d824a89204284a3c1a", BitConverter.ToString(cipher).Replace("-", "").ToLowerInvariant());
            Assert.Equal(plain, zip.CreateDecryptor(key, null).TransformFinalBlock(cipher, 0, cipher.Length));

            // Lengths 0 to 3 cover the no-padding, two-pad and one-pad cases, and the 27-character
            // sentence needs no padding.
            foreach (string s in new[] { "", "M", "Ma", "Man", "Many hands make light work." })
            {
                // Base64UM pads with its own CHAR_PADDING ('\0') where Base64 has '='.
                string encoded = Base64UM.Encode(Encoding.ASCII.GetBytes(s));
                Assert.Equal(Convert.ToBase64String(Encoding.ASCII.GetBytes(s)), encoded.Replace('\0', '='));
            }

            // The digest of the UTF-8 bytes comes back as a lowercase hex string.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Helper.ComputeHash("abc", Encoding.UTF8));

            // A central-header timestamp tag: flags for all three times, only the modification time.
            ExtendedTimestampTag tag = new ExtendedTimestampTag();
            tag.I(new byte[] { 7, 0x80, 0x51, 0x01, 0x00 }, 0, 5);
            // The access time stays at the value of a fresh tag, because the parsed block carries
            // only the modification time.
            Assert.Equal(new ExtendedTimestampTag().GetAccessTime(), tag.GetAccessTime());
            Assert.Throws<ArgumentOutOfRangeException>(() => tag.SetModificationTime(new DateTime(2040, 1, 1)));

            // The comparison ignores case and one trailing separator, but a doubled separator
            // makes the paths differ.
            Assert.True(PathHelper.IsSameDirectory(@"C:\Data\", @"c:\data"));
            Assert.False(PathHelper.IsSameDirectory(@"C:\Data\\", @"C:\Data"));
            // The checks below confirm that the file exists, sits in the given folder, and has the
            // given prefix and extension.
            string temp = PathHelper.CreateTempFile("pre", ".tmp", dir);
            Assert.True(File.Exists(temp));
            Assert.Equal(dir, Path.GetDirectoryName(temp));
            Assert.StartsWith("pre", Path.GetFileName(temp));
            Assert.Equal(".tmp", Path.GetExtension(temp));

            DateTime time = new DateTime(2015, 6, 7, 8, 9, 10, DateTimeKind.Utc);
            using (FileStream stream = new FileStream(temp, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Both times are set through an open stream handle rather than by path.
                FileTimeSetter.SetLastWriteTimeUtc(stream, time);
                FileTimeSetter.SetLastAccessTimeUtc(stream, time.AddDays(1));
            }
            // The times are read back by path after the stream is closed.
            Assert.Equal(time, File.GetLastWriteTimeUtc(temp));
            Assert.Equal(time.AddDays(1), File.GetLastAccessTimeUtc(temp));

            byte[] data = new byte[20000];
            new Random(1).NextBytes(data);
            MemoryStream read = new MemoryStream();
            // Copying through the wrapper must return all 20000 bytes unchanged.
            new LimitingStream(new MemoryStream(data)).CopyTo(read);
            Assert.Equal(data, read.ToArray());

            string iv = "0123456789abcdef";
            string secret = StringUtil.Encrypt("hello side code", "my key", iv, Encoding.UTF8, PaddingMode.PKCS7);
            Assert.Equal("hello side code", StringUtil.Decrypt(secret, "my key", iv, Encoding.UTF8, PaddingMode.PKCS7));
            // Decrypting with a different key yields an empty string rather than an exception.
            Assert.Equal("", StringUtil.Decrypt(secret, "other key", iv, Encoding.UTF8, PaddingMode.PKCS7));

            MemoryStream target = new MemoryStream();
            List<object> states = new List<object>();
            // With a 4096-byte buffer the 20000 bytes take several reads, so the callback is
            // expected at least twice, each time with the state object that was passed in.
            StreamUtil.Receive(new MemoryStream(data), target, new byte[4096], (state, e) => states.Add(state), TimeSpan.Zero, "st", "copy");
            Assert.Equal(data, target.ToArray());
            Assert.True(states.Count >= 2);
            Assert.All(states, s => Assert.Equal("st", s));

            byte[] packet = new byte[10];
            // This overload fills the whole array, and with only 5 of the 10 bytes available it
            // throws EndOfStreamException.
            StreamUtil.Receive(new MemoryStream(data, 0, 10), packet);
            Assert.Equal(data[9], packet[9]);
            Assert.Throws<EndOfStreamException>(() => StreamUtil.Receive(new MemoryStream(data, 0, 5), packet));
        }
    }
}
