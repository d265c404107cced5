/*
 * Covers the library's common helpers. These are encrypted and plain JSON and XML data files, the
 * AES, RSA and MD5 helpers, and the Config folder layout. They also include Loger level filtering
 * seen through a Trace listener, path and file utilities, SimpleApplication's entry-assembly
 * values read in a child process, and OnlineDateTime. xUnit builds a new CommonTests instance for
 * each test, so each test gets its own temporary folder, made in the constructor and removed in
 * Dispose. OnlineDateTimeTests sit in a non-parallel collection because they move process-wide
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Forms;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class CommonTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "CommonTests_" + Guid.NewGuid().ToString("N"));

        public CommonTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        [Theory]
        [InlineData(FileEncryptAlgorithm.None)]
        [InlineData(FileEncryptAlgorithm.Base64)]
        [InlineData(FileEncryptAlgorithm.AES)]
        public void DataFilesLoadWhatWasSavedWithEachAlgorithm(FileEncryptAlgorithm algorithm)
        {
            // The non-ASCII name checks that text survives the UTF-8 save and load in each form.
            JObject json = new JObject { ["name"] = "产品 A", ["count"] = 3 };
            // The sub folder doesn't exist yet, so Save has to create it.
            string jsonPath = Path.Combine(dir, "sub", "data.json");
            JsonFileUtils.Save(json, jsonPath, Encoding.UTF8, algorithm);
            // Load is given no algorithm, so it must tell the stored form from the file itself.
            Assert.True(JToken.DeepEquals(json, JsonFileUtils.Load(jsonPath, Encoding.UTF8)));

            XmlDocument xml = XmlFileUtils.Parse("<Store><Item Id=\"1\">值</Item></Store>");
            string xmlPath = Path.Combine(dir, "data.xml");
            XmlFileUtils.Save(xml, xmlPath, Encoding.UTF8, algorithm);
            Assert.Equal(xml.OuterXml, XmlFileUtils.Load(xmlPath, Encoding.UTF8).OuterXml);

            // Only the plain form keeps the document readable on disk.
            Assert.Equal(algorithm == FileEncryptAlgorithm.None, File.ReadAllText(xmlPath).Contains("<Store>"));
        }

        [Fact]
        public void PlainTextUnderTheEncryptedMarkIsNotReadable()
        {
            // AES_Decrypt gives "" for text that is not its cipher; Json parses that to nothing and
            // Xml refuses it.
            string jsonPath = Path.Combine(dir, "plain.json");
            File.WriteAllText(jsonPath, "SAE\u0001{\"name\":\"x\"}");
            Assert.Null(JsonFileUtils.Load(jsonPath, Encoding.UTF8));

            string xmlPath = Path.Combine(dir, "plain.xml");
            File.WriteAllText(xmlPath, "SAE\u0001<Store/>");
            Assert.Throws<XmlException>(() => XmlFileUtils.Load(xmlPath, Encoding.UTF8));
        }

        [Fact]
        public void AesAndRsaRoundTripAndMd5GivesTheKnownDigest()
        {
            // A 32-character key. Decrypting with a different 32-character key below must give an
            // empty string, not throw.
            string key = "0123456789abcdef0123456789abcdef";
            string cipher = EncryptHelper.AES_Encrypt("secret text", key, Encoding.UTF8);
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", EncryptHelper.AES_Decrypt(cipher, key, Encoding.UTF8));
            Assert.Equal(string.Empty, EncryptHelper.AES_Decrypt(cipher, "fedcba9876543210fedcba9876543210", Encoding.UTF8));
            // A short key that ends in a multibyte character still makes a 32-byte key.
            cipher = EncryptHelper.AES_Encrypt("secret text", "key密", Encoding.UTF8);
            Assert.Equal("secret text", EncryptHelper.AES_Decrypt(cipher, "key密", Encoding.UTF8));

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                // ToXmlString(false) holds only the public parameters, enough to encrypt; true
                // adds the private ones needed to decrypt.
                string publicKey = rsa.ToXmlString(false);
                string privateKey = rsa.ToXmlString(true);
                string shortText = "licence";
                string longText = new string('x', 300);   // more than one 117-byte block
                Assert.Equal(shortText, EncryptHelper.RSADecrypt(EncryptHelper.RSAEncrypt(shortText, publicKey), privateKey));
                Assert.Equal(longText, EncryptHelper.RSADecrypt(EncryptHelper.RSAEncrypt(longText, publicKey), privateKey));
            }

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashHelper.ComputeMD5("abc", Encoding.UTF8));
            string file = Path.Combine(dir, "abc.txt");
            // The file helper takes no encoding. File.WriteAllText writes UTF-8 without a byte
            // order mark, so the file holds the same three bytes and must give the same digest as
            // the string.
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashHelper.ComputeFileMD5(file));
        }

        /// <summary>
        /// Collects every message written to Trace. StringBuilder isn't thread-safe, so appends are
        /// locked in case writes come from other threads.
        /// </summary>
        class CaptureListener : TraceListener
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string message) { lock (Text) Text.Append(message); }
            public override void WriteLine(string message) { lock (Text) Text.AppendLine(message); }
        }

        [Fact]
        public void ConfigFoldersLogerAndPathAndFileHelpers()
        {
            // Every store path is expected under CommonApplicationData/Syromex/WAF, e.g. the p1
            // package store at Packages/p1.dat.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syromex", "WAF");
            Assert.Equal(root, Config.RootFolder);
            Assert.Equal(Path.Combine(root, "Download", "DownloadStore.dat"), Config.DownloadTaskStorePath);
            Assert.Equal(Path.Combine(root, "Packages", "p1.dat"), Config.GetPackagesStorePath("p1"));
            Assert.Equal(Path.Combine(root, "Download", "ReadyUpdate_p1.dat"), Config.GetReadyUpdatePath("p1"));
            Assert.True(Directory.Exists(Config.NewTokenStoreFolder));
            // AppFolder is the folder of the library assembly's code base.
            Assert.Equal(Path.GetDirectoryName(new Uri(typeof(Config).Assembly.EscapedCodeBase).LocalPath), Config.AppFolder);

            CaptureListener listener = new CaptureListener();
            Trace.Listeners.Add(listener);
            try
            {
                // A fresh mark so trace text from other tests can't satisfy the checks.
                string mark = Guid.NewGuid().ToString("N");
                Loger.WriteLine("error " + mark, LogLevel.Error);
                // Debug must be filtered out while Error passes, and a flag combination holding
                // Info and Trace must still be written.
                Loger.WriteLine("debug " + mark, LogLevel.Debug);
                Loger.WriteFormat(LogLevel.Info | LogLevel.Trace, "combined {0}", mark);
                string text = listener.Text.ToString();
                Assert.Contains("error " + mark, text);
                Assert.DoesNotContain("debug " + mark, text);
                Assert.Contains("combined " + mark, text);
            }
            finally
            {
                // Removed so the listener doesn't keep collecting after this test.
                Trace.Listeners.Remove(listener);
            }

            Assert.Equal(Path.Combine(Path.Combine(Path.Combine("a", "b"), "c"), "d"), PathUtils.Combine("a", "b", "c", "d"));
            string sep = Path.DirectorySeparatorChar.ToString();
            // A trailing separator doesn't make paths unequal, and a null path gives false rather
            // than an exception.
            Assert.True(PathUtils.PathEqual(sep + "data" + sep, sep + "data"));
            Assert.False(PathUtils.PathEqual(sep + "data", null));
            // The invalid character becomes a space.
            Assert.Equal("a b", PathUtils.ReplaceFileNameInvalidChars("a/b"));

            // The "new" folder doesn't exist yet; the returned file must exist, with the given
            // prefix and extension.
            string temp = PathUtils.GetTempFileName("log_", ".txt", Path.Combine(dir, "new"));
            Assert.True(File.Exists(temp));
            Assert.Equal(".txt", Path.GetExtension(temp));
            Assert.StartsWith("log_", Path.GetFileName(temp));
            // SafeDeleteFile reports whether it deleted: true the first time, then false once the
            // file is gone, without throwing.
            Assert.True(FileUtils.SafeDeleteFile(temp));
            Assert.False(File.Exists(temp));
            Assert.False(FileUtils.SafeDeleteFile(temp));
        }

        [Fact]
        public void SimpleApplicationNamesComeFromTheEntryAssembly()
        {
            // SimpleApplication reads the entry assembly, which in this process is the test
            // runner. A child program therefore carries the attributes to check and prints the
            // five values joined by "|".
            string output = CommonChildProgram.Run(@"
using System.Reflection;
using Syromex.AppFramework.Forms;
[assembly: AssemblyCompany(""Acme Tools"")]
[assembly: AssemblyProduct(""Batch Renamer"")]
[assembly: AssemblyInformationalVersion(""2.1.0-beta"")]
static class Program
{
    static void Main()
    {
        System.Console.WriteLine(string.Join(""|"", SimpleApplication.ExecutablePath, SimpleApplication.CompanyName,
            SimpleApplication.ProductName, SimpleApplication.ProductVersion, SimpleApplication.ModulePath));
    }
}");
            string[] parts = output.Split('|');
            Assert.Equal(5, parts.Length);
            Assert.Equal("child.exe", Path.GetFileName(parts[0]));
            Assert.True(Path.IsPathRooted(parts[0]));
            Assert.Equal("Acme Tools", parts[1]);
            Assert.Equal("Batch Renamer", parts[2]);
            Assert.Equal("2.1.0-beta", parts[3]);
            // ModulePath is the library's path, the copy beside child.exe.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(parts[0]), "Syromex.AppFramework.dll"), parts[4]);
        }
    }

    /// <summary>
    /// OnlineDateTime is process-wide and web requests restart it, so this runs after the parallel
    /// tests, alone.
    /// </summary>
    [CollectionDefinition("OnlineDateTime", DisableParallelization = true)]
    public class OnlineDateTimeCollection
    {
    }

    [Collection("OnlineDateTime")]
    public class OnlineDateTimeTests
    {
        [Fact]
        public void OnlineTimeRunsOnFromTheServerTime()
        {
            // A server time ten days back: Now must run on from it, not jump back to the local
            // clock.
            DateTime server = DateTime.Now.AddDays(-10);
            OnlineDateTime.Start(server);
            DateTime now = OnlineDateTime.Now;
            DateTime today = OnlineDateTime.Today;
            // Called before the asserts so this Start() call happens even if an assert below
            // fails.
            OnlineDateTime.Start();
            Assert.True(now >= server);
            // Allows up to a minute between Start and reading Now.
            Assert.True(now - server < TimeSpan.FromMinutes(1));
            // Today is the date of the shifted time, not of the local clock.
            Assert.Equal(server.Date, today);
        }
    }
}
